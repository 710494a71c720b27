/*
 * Builds the list of non-standard model folders under the configured packages folder, ordered by
 * the references between them. GetStandardMSModels first gathers the names to exclude: a fixed
 * list plus every folder whose single descriptor names a Microsoft publisher. GetCustomizedModels
 * reads each remaining folder's descriptor, keeps only references to other customized models
 * through GetDependencies, and hands the resulting Model list to a TopologicalSorter before
 * printing and returning the names. Each public method rescans the packages folder itself, and
 * GetDependencies calls GetCustomizedModelsUnsorted, which calls GetStandardMSModels, so one
 * GetCustomizedModels call reads the folder once more for every customized model it finds.
 */
using Cordova.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Cordova.UtilityClasses
{
    public class D365ModelSorter
    {
        /// <summary>
        /// Returns customized model names in dependency order. It also prints each name to the
        /// console, followed by one " -name" line per dependency.
        /// </summary>
        public List<string> GetCustomizedModels()
        {
            // The exclusion list is built once here and also passed to GetDependencies, so folders
            // and references are filtered with the same names.
            List<string> standardModels = GetStandardMSModels();
            List<Model> modelList = new List<Model>();
            List<string> orderedOutList = new List<string>();
            // Get a list of all Models in Deployment -- PackageDirectory
            DirectoryInfo PackageDirectory = new DirectoryInfo(Properties.Settings.Default.PackagesFolder);
            foreach (DirectoryInfo dir in PackageDirectory.GetDirectories())
            {
                // List.Contains compares exactly and case-sensitively, so a folder whose name
                // differs in case from a hard-coded entry is only excluded if its descriptor names
                // a Microsoft publisher.
                if (!standardModels.Contains(dir.Name))
                {
                    DirectoryInfo descriptorDir = new DirectoryInfo(dir.FullName + "\\Descriptor");
                    if (descriptorDir.Exists) // (saftey check -- incomplete models lack descriptors
                    {
                        var modelDescriptors = descriptorDir.GetFiles("*.xml");
                        // A folder with zero or several XML files in Descriptor is skipped
                        // entirely, so it is neither sorted nor returned. A model that references
                        // it gets no edge to it, because GetCustomizedModelsUnsorted applies the
                        // same one-file rule.
                        if (modelDescriptors.Length == 1) // (saftey check -- confirming only 1 descriptor) 
                        {
                            var m = new Model();
                            m.Name = dir.Name;  // Get ModelName
                            // Dependencies hold only references that are not standard and that
                            // GetCustomizedModelsUnsorted also finds, so every name here is one
                            // that this loop adds to modelList as well. The name lookup in
                            // getTopologicalSortOrder relies on that.
                            m.DependsOn = GetDependencies(modelDescriptors[0].FullName, standardModels);    // Get Dependencies
                            modelList.Add(m);   // Add Mode with its Dependencies to ModelList
                        }
                    }
                }
            }

            // Each entry of the returned array is used below as an index into modelList.
            int[] ordering = getTopologicalSortOrder(modelList);    // Sort models by dependency order
            // Reads the sort result from last to first. For A depending on B and B depending on C,
            // the edges are A→B and B→C. If Sort returned the indexes of A, B and C in that order,
            // this loop would emit C, B, A, putting each dependency before the model that needs
            // it.
            for (var i = ordering.Length - 1; i >= 0; i--)  // Write custom models in  sorted order
            {
                var m = modelList[ordering[i]];
                Console.WriteLine(m.Name);
                orderedOutList.Add(m.Name);
                if (m.DependsOn != null)
                {
                    foreach (var n in m.DependsOn)
                    {
                        Console.WriteLine(" -{0}", n);
                    }
                }
            }
            return orderedOutList;
        }
        /// <summary>
        /// Lists customized model folder names in the order GetDirectories returns them, without
        /// reading any descriptor content. GetDependencies uses it to decide which references point
        /// at other customized models.
        /// </summary>
        public List<string> GetCustomizedModelsUnsorted()
        {
            List<string> returnList = new List<string>();
            List<string> standardModels = GetStandardMSModels();
            // Get a list of all Models in Deployment -- PackageDirectory
            DirectoryInfo PackageDirectory = new DirectoryInfo(Properties.Settings.Default.PackagesFolder);
            foreach (DirectoryInfo dir in PackageDirectory.GetDirectories())
            {
                if (!standardModels.Contains(dir.Name))
                {
                    FileInfo fInfo = new FileInfo(dir.FullName + "\\Descriptor\\" + dir.Name + ".xml");
                    // This test is stricter than the one in GetCustomizedModels: the single XML
                    // file in Descriptor must also be named after the folder, for example
                    // Descriptor\MyModel.xml for folder MyModel.
                    if (fInfo.Exists && new DirectoryInfo(dir.FullName + "\\Descriptor").GetFiles("*.xml").Length == 1) // as GetCustomizedModels: only 1 descriptor
                    {
                        returnList.Add(dir.Name);
                    }
                }
            }
            return returnList;
         }

        /// <summary>
        /// Loads the descriptor and walks the direct children of its ModuleReferences element. A
        /// reference is kept only if its text is not a standard model name and is a customized
        /// model name, and both tests compare the whole inner text exactly, including case. The
        /// customized list is rebuilt on every call, which rescans the packages folder.
        /// </summary>
        private string[] GetDependencies(string descriptorFullPath, List<string> standardModels)
        {
            List<string> dependencies = new List<string>();
            List<string> cModels = GetCustomizedModelsUnsorted();

            System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
            xDoc.Load(descriptorFullPath);

            System.Xml.XmlElement xmlElement = xDoc.DocumentElement;
            // getNode searches only the direct children of the root, so ModuleReferences must sit
            // immediately under the document element.
            System.Xml.XmlNode mrNodes = getNode(xmlElement, "ModuleReferences");
            for (int i = 0; i < mrNodes.ChildNodes.Count; i++)
            {
               System.Xml.XmlNode refNode = mrNodes.ChildNodes.Item(i);
               if (!standardModels.Contains(refNode.InnerText))
               {
                   if (cModels.Contains(refNode.InnerText))
                   {
                       dependencies.Add(refNode.InnerText);
                   }
               }
            }
            return dependencies.ToArray();
        }
        /// <summary>
        /// Returns the first direct child of _node with the given name, or null when none matches.
        /// Deeper descendants are not searched.
        /// </summary>
        public System.Xml.XmlNode getNode(System.Xml.XmlNode _node, String _name)
        {
            for (int i = 0; i < _node.ChildNodes.Count; i++)
            {
                if (_node.ChildNodes.Item(i).Name == _name)
                {
                    return _node.ChildNodes.Item(i);
                }
            }
            return null;
        }
        /// <summary>
        /// Does the same search as getNode but returns the child's inner text. It returns an empty
        /// string instead of null when no child matches, so callers can call string methods on the
        /// result.
        /// </summary>
        public string getNodeStr(System.Xml.XmlNode _node, String _name)
        {
            for (int i = 0; i < _node.ChildNodes.Count; i++)
            {
                if (_node.ChildNodes.Item(i).Name == _name)
                {
                    return _node.ChildNodes.Item(i).InnerText;
                }
            }
            return "";
        }

        /// <summary>
        /// Registers one vertex per model and one edge from each model to every model it depends
        /// on, then returns the sorter's order.
        /// </summary>
        private int[] getTopologicalSortOrder(List<Model> modelList)
        {
            var ts = new TopologicalSorter(modelList.Count);

            var dict = new Dictionary<string, int>();
            for (int i = 0; i < modelList.Count; ++i)
            {
                // Keys are lower-cased names, so the lookups below ignore case. Two names that
                // differ only in case would share one key, and the later one wins.
                dict[modelList[i].Name.ToLower()] = ts.AddVertex(i);
            }

            for (int i = 0; i < modelList.Count; ++i)
            {
                if (modelList[i].DependsOn != null)
                {
                    for (int j = 0; j < modelList[i].DependsOn.Length; ++j)
                    {
                        // The edge source is the list index i, while the target is the vertex
                        // value stored for the dependency name. The dictionary lookup throws
                        // KeyNotFoundException for a name not in modelList, and the filtering in
                        // GetDependencies keeps such names out.
                        ts.AddEdge(i, dict[modelList[i].DependsOn[j].ToLower()]);
                    }
                }
            }
            return ts.Sort();
        }

        /// <summary>
        /// Holds one model's folder name and the names of the customized models it references.
        /// </summary>
        private class Model
        {
            public string Name { get; set; }
            public string[] DependsOn { get; set; }
        }

        /// <summary>
        /// Returns the names treated as standard: the fixed entries below, then every package
        /// folder whose single descriptor has a Publisher element containing "microsoft" in any
        /// case. The list is used only for membership tests, so it may hold names of folders that
        /// do not exist locally.
        /// </summary>
        public List<string> GetStandardMSModels()
        {
            List<string> standardModels = new List<string>();

            // Callers check entries with Contains, which compares exactly and case-sensitively.
            // Entries such as "$tf" and "bin" make those non-model folders count as standard, so
            // they are skipped too.
            standardModels.Add("$tf");
            standardModels.Add("AccountsPayableMobile");
            standardModels.Add("ApplicationCommon");
            standardModels.Add("ApplicationFoundation");
            standardModels.Add("ApplicationFoundationFormAdaptor");
            standardModels.Add("ApplicationPlatform");
            standardModels.Add("ApplicationPlatformFormAdaptor");
            standardModels.Add("ApplicationSuite");
            standardModels.Add("ApplicationSuiteFormAdaptor");
            standardModels.Add("ApplicationWorkspaces");
            standardModels.Add("ApplicationWorkspacesFormAdaptor");
            standardModels.Add("AppTroubleshooting");
            standardModels.Add("AppTroubleshootingCore");
            standardModels.Add("AssetLeasing");
            standardModels.Add("ATLApplicationSuite");
            standardModels.Add("AtlCoreFinancial");
            standardModels.Add("AtlCostAccounting");
            standardModels.Add("AtlFoundation");
            standardModels.Add("AtlMaterialhandling");
            standardModels.Add("ATLTestCaseCommon");
            standardModels.Add("AtlPersonnel");
            standardModels.Add("AtlSampleTests");
            standardModels.Add("BankTypes");
            standardModels.Add("BenefitsManagement");
            standardModels.Add("bin");
            standardModels.Add("Bundle");
            standardModels.Add("BusinessProcess");
            standardModels.Add("Calendar");
            standardModels.Add("CaseManagement");
            standardModels.Add("CDSVirtualEntity");
            standardModels.Add("CommunityDrivenEngineeringTests");
            standardModels.Add("ContactPerson");
            standardModels.Add("CostAccounting");
            standardModels.Add("CostAccountingAX");
            standardModels.Add("CostAccountingService");
            standardModels.Add("CreditManagement");
            standardModels.Add("Currency");
            standardModels.Add("CustomFields");
            standardModels.Add("DataExpansionTool");
            standardModels.Add("DataFeeds");
            standardModels.Add("DataImpExpApplication");
            standardModels.Add("DataMaintenance");
            standardModels.Add("DataMaintenanceTypes");
            standardModels.Add("DataSharing");
            standardModels.Add("Datastack");
            standardModels.Add("DataUpgrade");
            standardModels.Add("DataUpgradePlatform");
            standardModels.Add("DemoDataSuite");
            standardModels.Add("DemoDataWellKnownValues");
            standardModels.Add("Dimensions");
            standardModels.Add("Directory");
            standardModels.Add("DirectoryUpgrade");
            standardModels.Add("DOM");
            standardModels.Add("ElectronicReporting");
            standardModels.Add("ElectronicReportingAppSuiteIntegration");
            standardModels.Add("ElectronicReportingBusinessDoc");
            standardModels.Add("ElectronicReportingCore");
            standardModels.Add("ElectronicReportingDotNetUtils");
            standardModels.Add("ElectronicReportingForAx");
            standardModels.Add("ElectronicReportingForRetail");
            standardModels.Add("ElectronicReportingInternal");
            standardModels.Add("ElectronicReportingMapping");
            standardModels.Add("EngineeringChangeManagement");
            standardModels.Add("EntAssetManufacturingExecution");
            standardModels.Add("EntAssetManufacturingExecutionBackoffice");
            standardModels.Add("EntAssetManufacturingExecutionInterface");
            standardModels.Add("EnterpriseAssetManagementAppSuite");
            standardModels.Add("EnterpriseAssetManagementIot");
            standardModels.Add("EnterpriseAssetManagementMobile");
            standardModels.Add("ExpenseManagement");
            standardModels.Add("ExpenseMobile");
            standardModels.Add("FinanceInsightsContracts");
            standardModels.Add("FinancialDimensionService");
            standardModels.Add("FinancialReporting");
            standardModels.Add("FinancialReportingEntityStore");
            standardModels.Add("FiscalBooks");
            standardModels.Add("FiscalBooksFormAdaptor");
            standardModels.Add("FleetManagement");
            standardModels.Add("FleetManagementExtension");
            standardModels.Add("FleetManagementUnitTests");
            standardModels.Add("GeneralLedger");
            standardModels.Add("GeneralLedgerFormAdaptor");
            standardModels.Add("Globalizationfeature");
            standardModels.Add("GlobalUnifiedPricing");
            standardModels.Add("HRPlatform");
            standardModels.Add("InboundTransportationManagement");
            standardModels.Add("InstallationRecords");
            standardModels.Add("InventoryDimensionConversion");
            standardModels.Add("IoTIntelligenceCore");
            standardModels.Add("IoTIntelligenceManufacturing");
            standardModels.Add("Kitting");
            standardModels.Add("Leave");
            standardModels.Add("Ledger");
            standardModels.Add("ManufacturingExecution");
            standardModels.Add("ManufacturingExecutionBackoffice");
            standardModels.Add("ManufacturingExecutionCommon");
            standardModels.Add("ManufacturingExecutionInterface");
            standardModels.Add("ManufacturingExecutionThirdParty");
            standardModels.Add("MasterPlanningService");
            standardModels.Add("MaterialHandlingEquipmentInterface");
            standardModels.Add("Measurement");
            standardModels.Add("MessageProcessor");
            standardModels.Add("MetadataExport");
            standardModels.Add("MixedRealityCore");
            standardModels.Add("MixedRealityManufacturing");
            standardModels.Add("MonitoringAndTelemetry");
            standardModels.Add("OperationalInsights");
            standardModels.Add("PaymentPredictor");
            standardModels.Add("Personnel");
            standardModels.Add("PersonnelBusinessProcess");
            standardModels.Add("PersonnelCore");
            standardModels.Add("PersonnelManagement");
            standardModels.Add("PersonnelMobile");
            standardModels.Add("PersonnelUpgrade");
            standardModels.Add("Plugins");
            standardModels.Add("Policy");
            standardModels.Add("ProcessAdvisorIntegration");
            standardModels.Add("ProcessAutomation");
            standardModels.Add("ProcessGuide");
            standardModels.Add("Project");
            standardModels.Add("ProjectMobile");
            standardModels.Add("ProjectOperations");
            standardModels.Add("PublicSector");
            standardModels.Add("PublicSectorFormAdaptor");
            standardModels.Add("RebatesAndDeductions");
            standardModels.Add("Recruitment");
            standardModels.Add("RegulatoryServices");
            standardModels.Add("Retail");
            standardModels.Add("RetailEod");
            standardModels.Add("RetailFormAdaptor");
            standardModels.Add("RetailTeamsIntegration");
            standardModels.Add("RevenueRecognition");
            standardModels.Add("ScaleUnitDatapipeline");
            standardModels.Add("ScaleUnitManagement");
            standardModels.Add("SCMInsights");
            standardModels.Add("SCMMobile");
            standardModels.Add("SelfHealing");
            standardModels.Add("SelfHealingRules");
            standardModels.Add("SourceDocumentation");
            standardModels.Add("SourceDocumentationTypes");
            standardModels.Add("StaticMetadata");
            standardModels.Add("Subledger");
            standardModels.Add("SubscriptionBilling");
            standardModels.Add("SystemHealth");
            standardModels.Add("Tax");
            standardModels.Add("TaxEngine");
            standardModels.Add("TestEssentials");
            standardModels.Add("TimesheetMobile");
            standardModels.Add("Tutorial");
            standardModels.Add("UnitOfMeasure");
            standardModels.Add("WarehouseExecutionWorkload");
            standardModels.Add("WarehouseExecutionWorkloadBackoffice");
            standardModels.Add("WarehouseOrders");
            standardModels.Add("WarehouseOrdersIntegration");
            standardModels.Add("WarehousePlanning");
            standardModels.Add("WHSTests");
            standardModels.Add("WHSAppTaskValidator");
            standardModels.Add("WMSAdvancedMigration");
            standardModels.Add("WorkloadCommon");
            standardModels.Add("SupplyChainPlanning");
            standardModels.Add("ExportControl");
            standardModels.Add("FinTag");
            standardModels.Add("BusinessIntelligence");
            standardModels.Add("GlobalizationLTM");
            standardModels.Add("Microservices");
            standardModels.Add("ArchiveService");
            standardModels.Add("fieldserviceintegration");
            standardModels.Add("PayrollIntegration");
            standardModels.Add("SCMCopilot");

            // Add models from PackageDirectory with a Descriptor from Microsoft.
            DirectoryInfo PackageDirectory = new DirectoryInfo(Properties.Settings.Default.PackagesFolder);
            // Uses the same descriptor rule as GetCustomizedModels: a Descriptor subfolder with
            // exactly one XML file, whatever that file is named.
            foreach (DirectoryInfo dir in PackageDirectory.GetDirectories())
            {
                DirectoryInfo descriptorDir = new DirectoryInfo(dir.FullName + "\\Descriptor");
                if (descriptorDir.Exists)
                {
                    var modelDescriptors = descriptorDir.GetFiles("*.xml");
                    if (modelDescriptors.Length == 1)
                    {
                        System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
                        xDoc.Load(modelDescriptors[0].FullName);

                        System.Xml.XmlElement xmlElement = xDoc.DocumentElement;
                        // getNodeStr returns an empty string when the root has no direct Publisher
                        // child, so such a folder simply stays out of the list.
                        if(getNodeStr(xmlElement, "Publisher").ToLower().Contains("microsoft"))
                        {
                            // Avoids a second entry when a hard-coded name is also published by
                            // Microsoft.
                            if (!standardModels.Contains(dir.Name))
                            {
                                standardModels.Add(dir.Name);
                            }
                        }
                    }
                }
            }
            return standardModels;
        }
    }
}
