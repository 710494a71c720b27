/*
 * Moves configuration between three stores: the user settings in Properties.Settings.Default, five
 * configuration tables in the SQL database, and an XML settings file. SaveSettings writes the user
 * settings and every row of those tables to XML. LoadSettings parses such a file back into a
 * USettings object. ApplySettings copies the selected sections of a USettings into the user
 * settings and replaces the selected tables through one SQL batch run in a transaction.
 * InitSettings fills blank settings with defaults and, on a first run, creates the database and
 * schema from script files. UpgradeDB runs the numbered scripts above the stored DBVersion.
 * Exceptions caught in these methods are shown in a message box and logged, not rethrown.
 */
using Microsoft.TeamFoundation.Client;
using Microsoft.VisualStudio.Services.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Cordova.DB;
using System.Windows;
using Cordova.Utility;
using log4net;

using System.Xml;
using System.IO;


namespace Cordova.UtilityClasses
{
    public class Settings
    {
        /// <summary>
        /// One logger is shared by all instances and named after this class.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Each flag in settingOptions selects one section. The user-setting sections are assigned
        /// and saved before the try block, so an exception there escapes the method, and a later
        /// database failure does not undo settings that were already saved. Each selected table
        /// section becomes a TRUNCATE followed by one INSERT per row with explicit identity values,
        /// so every row keeps the id it had in the source rather than receiving a new identity
        /// value.
        /// </summary>
        public void ApplySettings(USettings settings, UImportSettingsOptions settingOptions)
        {
            // Holds the whole SQL batch. Nothing reaches the database until every selected table
            // section has been appended.
            StringBuilder sb = new StringBuilder();
            // A new dictionary is built for each row. GenInsStatement enumerates the same
            // unchanged dictionary twice, once for column names and once for values, so the two
            // lists stay aligned.
            Dictionary<string, string> fieldsVals = new Dictionary<string, string>();
            if (settingOptions.DBSettings)
            {

                Properties.Settings.Default.SQLAuthentication = settings.SQLAuthentication;
                Properties.Settings.Default.SQLDatabaseServer = settings.SQLDatabaseServer;
                Properties.Settings.Default.SQLDatabase = settings.SQLDatabase;
                Properties.Settings.Default.SQLUsername = settings.SQLUsername;
                Properties.Settings.Default.SQLPassword = settings.SQLPassword;
            }
            if (settingOptions.AzureDevOpsSettings) 
            {
                Properties.Settings.Default.ADOOrgURL = settings.ADOOrgURL;
                // The token is copied exactly as held in USettings. VersionControlServerWrapper
                // passes this setting through StaticMethods.DecryptString before use, so the value
                // must already be in the form that method accepts.
                Properties.Settings.Default.ADOPersonalAccessToken = settings.ADOPersonalAccessToken;
                
            }
            // Project has its own flag, separate from the org URL and token, even though
            // LoadSettings reads all three from the same AzureDevOps element.
            if (settingOptions.Project) 
            {
                Properties.Settings.Default.ADOProject = settings.ADOProject;
            }

            if (settingOptions.Workspace) 
            {
                Properties.Settings.Default.Workspace = settings.Workspace;
            }

            if (settingOptions.WorkingFolder) 
            {
                Properties.Settings.Default.WorkingFolder = settings.WorkingFolder;
            }
            if (settingOptions.PackagesFolder) 
            {
                Properties.Settings.Default.PackagesFolder = settings.PackagesFolder;
            }
            if (settingOptions.BuildLogFolder) 
            {
                Properties.Settings.Default.BuildLogFolder = settings.BuildLogFolder;
            }
            if (settingOptions.ConflictsLogFolder) 
            {
                Properties.Settings.Default.ConflictsLogFolder = settings.ConflictsLogFolder;
            }

            if (settingOptions.TFLocation) 
            {
                Properties.Settings.Default.TFLocation = settings.TFLocation;
            }
            // The tool choice and its executable path are applied together, so one is never
            // updated without the other.
            if (settingOptions.MergeToolLocation) 
            {
                Properties.Settings.Default.MergeTool = settings.MergeTool;
                Properties.Settings.Default.MergeToolLocation = settings.MergeToolLocation;
            }
            // Persists the user-setting sections. This happens whether or not any table section is
            // selected.
            Properties.Settings.Default.Save();
            try
            {
                // TRUNCATE removes every existing row, so an empty Branches list leaves the table
                // empty. SQL Server allows IDENTITY_INSERT ON for only one table per session at a
                // time, so each section switches it OFF before the next section switches it on.
                if (settingOptions.Branches) 
                {
                    sb.AppendLine("TRUNCATE TABLE Branches;");
                    sb.AppendLine("SET IDENTITY_INSERT Branches ON;");
                    foreach (Branch br in settings.Branches) 
                    {
                        fieldsVals = new Dictionary<string, string>();
                        // Numeric values are emitted unquoted with ToString. Text values go
                        // through SqlQuote so they become quoted SQL literals.
                        fieldsVals.Add("BranchId", br.BranchId.ToString());
                        fieldsVals.Add("Path", SqlQuote(br.Path));
                        fieldsVals.Add("LocalPath", SqlQuote(br.LocalPath));
                        fieldsVals.Add("BranchDesc", SqlQuote(br.BranchDesc));
                        GenInsStatement(sb, "Branches", fieldsVals);
                    }
                    sb.AppendLine("SET IDENTITY_INSERT Branches OFF;");

                }
                if (settingOptions.FormConfiguration) 
                {
                    sb.AppendLine("TRUNCATE TABLE FormConfiguration;");
                    sb.AppendLine("SET IDENTITY_INSERT FormConfiguration ON;");
                    foreach (FormConfiguration fc in settings.FormConfigurations) 
                    {
                        fieldsVals = new Dictionary<string, string>();
                        fieldsVals.Add("FormConfigId", fc.FormConfigId.ToString());
                        fieldsVals.Add("ReportTypeId", fc.ReportTypeId.ToString());
                        fieldsVals.Add("FormConfigDesc", SqlQuote(fc.FormConfigDesc));
                        fieldsVals.Add("SourceBranchId", fc.SourceBranchId.ToString());

                        // A missing target is written as the bare SQL keyword NULL, not as a
                        // quoted string.
                        if (!fc.TargetBranchId.HasValue)
                        {
                            fieldsVals.Add("TargetBranchId", "NULL");
                        }
                        else 
                        {
                            fieldsVals.Add("TargetBranchId", fc.TargetBranchId.ToString());
                        }
                        // The bool is written as the bit literal 1 or 0.
                        if (fc.Baseless)
                        {
                            fieldsVals.Add("Baseless", "1");
                        }
                        else
                        {
                            fieldsVals.Add("Baseless", "0");
                        }

                        GenInsStatement(sb, "FormConfiguration", fieldsVals);
                    }
                    sb.AppendLine("SET IDENTITY_INSERT FormConfiguration OFF;");
                }
                if (settingOptions.ReportConfiguration) 
                {
                    // SQL Server refuses to TRUNCATE a table that is referenced by a foreign key.
                    // The constraint from ReportTabs is therefore dropped before both tables are
                    // emptied and recreated only after both have been refilled.
                    sb.AppendLine("ALTER TABLE ReportTabs DROP CONSTRAINT [FK_ReportTabs_ReportConfigId];");

                    sb.AppendLine("TRUNCATE TABLE ReportConfiguration;");
                    sb.AppendLine("TRUNCATE TABLE ReportTabs;");

                    sb.AppendLine("SET IDENTITY_INSERT ReportConfiguration ON;");
                    foreach (ReportConfiguration rc in settings.ReportConfigurations)
                    {
                        fieldsVals = new Dictionary<string, string>();
                        fieldsVals.Add("ReportConfigId", rc.ReportConfigId.ToString());
                        fieldsVals.Add("ReportConfigDesc", SqlQuote(rc.ReportConfigDesc));


                        GenInsStatement(sb, "ReportConfiguration", fieldsVals);
                    }
                    sb.AppendLine("SET IDENTITY_INSERT ReportConfiguration OFF;");

                    

                    // While the constraint is dropped, tab rows can be inserted without checks.
                    // Re-adding the constraint below validates every ReportConfigId, so a tab that
                    // points at a configuration not in the new list makes the batch fail.
                    sb.AppendLine("SET IDENTITY_INSERT ReportTabs ON;");
                    foreach (ReportTab rt in settings.ReportTabs)
                    {
                        fieldsVals = new Dictionary<string, string>();
                        fieldsVals.Add("ReportTabId", rt.ReportTabId.ToString());
                        fieldsVals.Add("ReportConfigId", rt.ReportConfigId.ToString());
                        fieldsVals.Add("ReportTypeId", rt.ReportTypeId.ToString());
                        fieldsVals.Add("ReportTabDesc", SqlQuote(rt.ReportTabDesc));


                        fieldsVals.Add("SourceBranchId", rt.SourceBranchId.ToString());

                        if (!rt.TargetBranchId.HasValue)
                        {
                            fieldsVals.Add("TargetBranchId", "NULL");
                        }
                        else
                        {
                            fieldsVals.Add("TargetBranchId", rt.TargetBranchId.ToString());
                        }

                        GenInsStatement(sb, "ReportTabs", fieldsVals);
                    }
                    sb.AppendLine("SET IDENTITY_INSERT ReportTabs OFF;");

                    // The constraint is recreated with ON DELETE CASCADE, so deleting a
                    // ReportConfiguration row later also removes its tabs.
                    sb.AppendLine("ALTER TABLE ReportTabs ADD CONSTRAINT [FK_ReportTabs_ReportConfigId] FOREIGN KEY (ReportConfigId) REFERENCES ReportConfiguration(ReportConfigId) ON DELETE CASCADE;");
                }
                // BuildConfiguration rows carry a BranchId and are written the same way as the
                // other tables.
                if (settingOptions.BuildConfiguration) 
                {
                    sb.AppendLine("TRUNCATE TABLE BuildConfiguration;");
                    sb.AppendLine("SET IDENTITY_INSERT BuildConfiguration ON;");
                    foreach (BuildConfiguration bc in settings.BuildConfigurations) 
                    {
                        fieldsVals = new Dictionary<string, string>();
                        fieldsVals.Add("BuildConfigId", bc.BuildConfigId.ToString());
                        fieldsVals.Add("BranchId", bc.BranchId.ToString());
                        fieldsVals.Add("BuildConfigDesc", SqlQuote(bc.BuildConfigDesc));
                        fieldsVals.Add("MetadataPath", SqlQuote(bc.MetadataPath));
                        GenInsStatement(sb, "BuildConfiguration", fieldsVals);
                    }
                    sb.AppendLine("SET IDENTITY_INSERT BuildConfiguration OFF;");
                }


                // The whole batch runs as a single command inside one transaction. If any
                // statement raises an error, ExecuteNonQuery throws, Commit is skipped, and
                // disposing the transaction rolls it back, so the truncates do not stay applied
                // without their inserts.
                using (SqlConnection conn = new SqlConnection(UtilityFunctions.GetConnectionString()))
                {
                    conn.Open();

                    using (SqlTransaction tran = conn.BeginTransaction())
                    using (SqlCommand cmd = new SqlCommand(sb.ToString(), conn, tran))
                    {
                        cmd.ExecuteNonQuery();
                        tran.Commit();
                    }
                    conn.Close();
                }
            }

            catch (Exception ex)
            {
                // Combines the outer message with the inner exception's message, or with an empty
                // string when there is no inner exception.
                string strErrMsg = String.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(strErrMsg, "Error");
                logger.Error(strErrMsg, ex);
            }
        }

        /// <summary>
        /// Returns null only when the root element name is wrong. On any other exception, such as
        /// an unreadable file, a missing section, or a bad number, the error is reported and the
        /// partly filled USettings is still returned. A missing section makes getNode return null,
        /// and the next access on that node throws into the catch.
        /// </summary>
        public USettings LoadSettings(string filePathName)
        {
            USettings cordovaSettings = new USettings();
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched during Load.
                xmlDocument.XmlResolver = null;

                xmlDocument.Load(filePathName);

                XmlElement root = xmlDocument.DocumentElement;
                // Only the root element's name is checked. The Version element is never read.
                if (root.Name != "CordovaSettings") 
                {
                    MessageBox.Show("XML Document is not a Cordova settings file.");
                    return null;
                }

                // One counter is reused by every section loop below.
                int i;
                var nodeDB = getNode(root, "Database");
                // A missing element yields "" from getNodeStr, and Convert.ToInt32("") throws
                // FormatException. A missing numeric field therefore aborts the rest of the load.
                cordovaSettings.SQLAuthentication = Convert.ToInt32(getNodeStr(nodeDB, "Authentication"));
                cordovaSettings.SQLDatabaseServer = getNodeStr(nodeDB, "DatabaseServer");
                cordovaSettings.SQLDatabase = getNodeStr(nodeDB, "Database");
                cordovaSettings.SQLUsername = getNodeStr(nodeDB, "UserName");
                cordovaSettings.SQLPassword = getNodeStr(nodeDB, "Password");

                var nodeADO = getNode(root, "AzureDevOps");
                cordovaSettings.ADOOrgURL = getNodeStr(nodeADO, "OrgURL");
                cordovaSettings.ADOPersonalAccessToken = getNodeStr(nodeADO, "PersonalAccessToken");
                // Project and Workspace are read from the AzureDevOps element, matching where
                // SaveSettings writes them.
                cordovaSettings.ADOProject = getNodeStr(nodeADO, "Project");
                cordovaSettings.Workspace = getNodeStr(nodeADO, "Workspace");

                var nodeFolders = getNode(root, "Folders");
                cordovaSettings.WorkingFolder = getNodeStr(nodeFolders, "WorkingFolder");
                cordovaSettings.PackagesFolder = getNodeStr(nodeFolders, "PackagesFolder");
                cordovaSettings.BuildLogFolder = getNodeStr(nodeFolders, "BuildLogFolder");
                cordovaSettings.ConflictsLogFolder = getNodeStr(nodeFolders, "ConflictsLogFolder");

                var nodeExecs = getNode(root, "Executables");
                cordovaSettings.TFLocation = getNodeStr(nodeExecs, "TFLocation");
                cordovaSettings.MergeTool = Convert.ToInt32(getNodeStr(nodeExecs, "MergeTool"));
                cordovaSettings.MergeToolLocation = getNodeStr(nodeExecs, "MergeToolLocation");

                // Any of these is null when its element is absent. The first loop that touches a
                // null node then throws, after the scalar settings above have already been filled.
                XmlNode xmlDocRootBranches = getNode(root, "Branches");
                XmlNode xmlDocRootFormConfigurations = getNode(root, "FormConfigurations");
                XmlNode xmlDocRootReportConfigurations = getNode(root, "ReportConfigurations");
                XmlNode xmlDocRootReportTabs = getNode(root, "ReportTabs");
                XmlNode xmlDocRootBuildConfigurations = getNode(root, "BuildConfigurations");


                // Every child node of the section is treated as one row, whatever its element
                // name. Fields are looked up by name, so their order inside a row does not matter.
                for (i = 0; i < xmlDocRootBranches.ChildNodes.Count; i++)
                {
                    XmlNode nodeBranch = xmlDocRootBranches.ChildNodes.Item(i);
                    Branch branch = new Branch();
                    branch.BranchId =  Convert.ToInt32(getNodeStr(nodeBranch, "BranchId"));
                    branch.Path = getNodeStr(nodeBranch, "Path");
                    branch.LocalPath = getNodeStr(nodeBranch, "LocalPath");
                    branch.BranchDesc = getNodeStr(nodeBranch, "BranchDesc");
                    cordovaSettings.Branches.Add(branch);
                }
                for (i = 0; i < xmlDocRootFormConfigurations.ChildNodes.Count; i++)
                {
                    XmlNode nodeFormConfiguration = xmlDocRootFormConfigurations.ChildNodes.Item(i);
                    FormConfiguration formconfig = new FormConfiguration();
                    formconfig.FormConfigId = Convert.ToInt32(getNodeStr(nodeFormConfiguration, "FormConfigId"));
                    formconfig.ReportTypeId = Convert.ToInt32(getNodeStr(nodeFormConfiguration, "ReportTypeId"));
                    formconfig.FormConfigDesc = getNodeStr(nodeFormConfiguration, "FormConfigDesc");
                    formconfig.SourceBranchId = Convert.ToInt32(getNodeStr(nodeFormConfiguration, "SourceBranchId"));
                    // SaveSettings writes a null TargetBranchId as an empty element because a null
                    // Nullable<int> formats as "". An empty value here therefore leaves the
                    // property null instead of being converted.
                    if (getNodeStr(nodeFormConfiguration, "TargetBranchId") != "")
                    {
                        formconfig.TargetBranchId = Convert.ToInt32(getNodeStr(nodeFormConfiguration, "TargetBranchId"));
                    }
                    // SaveSettings writes the bool as "True" or "False". Convert.ToBoolean accepts
                    // these strings case-insensitively and throws on anything else, including "".
                    formconfig.Baseless = Convert.ToBoolean(getNodeStr(nodeFormConfiguration, "Baseless"));

                    cordovaSettings.FormConfigurations.Add(formconfig);
                }
                for (i = 0; i < xmlDocRootReportConfigurations.ChildNodes.Count; i++)
                {
                    XmlNode nodeReportConfiguration = xmlDocRootReportConfigurations.ChildNodes.Item(i);
                    ReportConfiguration reportConfiguration = new ReportConfiguration();
                    reportConfiguration.ReportConfigId = Convert.ToInt32(getNodeStr(nodeReportConfiguration, "ReportConfigId"));
                    reportConfiguration.ReportConfigDesc = getNodeStr(nodeReportConfiguration, "ReportConfigDesc");

                    cordovaSettings.ReportConfigurations.Add(reportConfiguration);
                }
                for (i = 0; i < xmlDocRootReportTabs.ChildNodes.Count; i++)
                {
                    XmlNode nodeReportTabs = xmlDocRootReportTabs.ChildNodes.Item(i);
                    ReportTab reportTab = new ReportTab();
                    reportTab.ReportTabId = Convert.ToInt32(getNodeStr(nodeReportTabs, "ReportTabId"));
                    reportTab.ReportConfigId = Convert.ToInt32(getNodeStr(nodeReportTabs, "ReportConfigId"));
                    reportTab.ReportTypeId = Convert.ToInt32(getNodeStr(nodeReportTabs, "ReportTypeId"));
                    reportTab.ReportTabDesc = getNodeStr(nodeReportTabs, "ReportTabDesc");
                    reportTab.SourceBranchId = Convert.ToInt32(getNodeStr(nodeReportTabs, "SourceBranchId"));
                    // Same empty-means-null handling as for form configurations.
                    if (getNodeStr(nodeReportTabs, "TargetBranchId") != "")
                    {
                        reportTab.TargetBranchId = Convert.ToInt32(getNodeStr(nodeReportTabs, "TargetBranchId"));
                    }
                    cordovaSettings.ReportTabs.Add(reportTab);
                }
                for (i = 0; i < xmlDocRootBuildConfigurations.ChildNodes.Count; i++)
                {
                    XmlNode nodeBuildConfiguration = xmlDocRootBuildConfigurations.ChildNodes.Item(i);
                    BuildConfiguration buildConfiguration = new BuildConfiguration();
                    buildConfiguration.BuildConfigId = Convert.ToInt32(getNodeStr(nodeBuildConfiguration, "BuildConfigId"));
                    buildConfiguration.BuildConfigDesc = getNodeStr(nodeBuildConfiguration, "BuildConfigDesc");
                    buildConfiguration.BranchId = Convert.ToInt32(getNodeStr(nodeBuildConfiguration, "BranchId"));
                    buildConfiguration.MetadataPath = getNodeStr(nodeBuildConfiguration, "MetadataPath");

                    cordovaSettings.BuildConfigurations.Add(buildConfiguration);
                }
            }
            catch (Exception ex)
            {
                string strErrMsg = String.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(strErrMsg, "Error");
                logger.Error(strErrMsg, ex);
            }
            // The object is returned even if the catch ran.
            return cordovaSettings;
        }
        /// <summary>
        /// Builds one statement from the pairs. For example, {BranchId:"3", Path:"'$/A'"} on
        /// Branches appends INSERT INTO Branches(BranchId,Path) VALUES (3,'$/A');. Values must
        /// already be SQL literals, because they are inserted verbatim.
        /// </summary>
        private void GenInsStatement(StringBuilder sb, string tableName, Dictionary<string, string> fieldsVals)
        {
            string sql = "INSERT INTO " + tableName + "(";

            foreach (KeyValuePair<string, string>  ent in fieldsVals) 
            {
                sql += ent.Key + ",";
            }
            // Strips the trailing comma left by the loop.
            sql = sql.Substring(0, sql.Length-1);
            sql += ") VALUES (";
            foreach (KeyValuePair<string, string> ent in fieldsVals)
            {
                sql += ent.Value + ",";
            }
            sql = sql.Substring(0, sql.Length - 1);
            sql += ");";

            sb.AppendLine(sql);

        }
        /// <summary>
        /// Wraps text in single quotes and doubles any embedded quote, so it's becomes 'it''s'. A
        /// null string becomes '', so null text is stored as an empty string rather than NULL.
        /// </summary>
        private static string SqlQuote(string value)
        {
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }
        /// <summary>
        /// Returns the InnerText of the first direct child whose name matches exactly
        /// (case-sensitive). It returns "" when there is no match, which callers cannot tell apart
        /// from an empty element.
        /// </summary>
        private String getNodeStr(XmlNode _node, String _name)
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
        /// Returns the first direct child with the given name, or null when there is none.
        /// </summary>
        private XmlNode getNode(XmlNode _node, String _name)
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
        /// Writes the file in the layout that LoadSettings reads. Stored values, including the
        /// password and the personal access token, are written exactly as they are held in the
        /// settings. Table rows are read through the Entities context, one ToList per table.
        /// </summary>
        public void SaveSettings(string filePathName)
        {
            System.Xml.XmlWriter writer = null;
            try
            {
                // Creates or overwrites the file at the given path.
                writer = System.Xml.XmlWriter.Create(filePathName);
                writer.WriteStartDocument();
                writer.WriteStartElement("CordovaSettings");
                // Written for identification only; LoadSettings does not read it.
                writer.WriteElementString("Version", "1.0");

                writer.WriteStartElement("Database");
                writer.WriteElementString("Authentication", Properties.Settings.Default.SQLAuthentication.ToString());
                writer.WriteElementString("DatabaseServer", Properties.Settings.Default.SQLDatabaseServer);

                writer.WriteElementString("Database", Properties.Settings.Default.SQLDatabase);
                writer.WriteElementString("UserName", Properties.Settings.Default.SQLUsername);
                writer.WriteElementString("Password", Properties.Settings.Default.SQLPassword);
                writer.WriteEndElement();

                writer.WriteStartElement("AzureDevOps");
                writer.WriteElementString("OrgURL", Properties.Settings.Default.ADOOrgURL);
                writer.WriteElementString("PersonalAccessToken", Properties.Settings.Default.ADOPersonalAccessToken);
                writer.WriteElementString("Project", Properties.Settings.Default.ADOProject);
                writer.WriteElementString("Workspace", Properties.Settings.Default.Workspace);
                writer.WriteEndElement();

                writer.WriteStartElement("Folders");
                writer.WriteElementString("WorkingFolder", Properties.Settings.Default.WorkingFolder);
                writer.WriteElementString("PackagesFolder", Properties.Settings.Default.PackagesFolder);
                writer.WriteElementString("BuildLogFolder", Properties.Settings.Default.BuildLogFolder);
                writer.WriteElementString("ConflictsLogFolder", Properties.Settings.Default.ConflictsLogFolder);

                writer.WriteEndElement();

                writer.WriteStartElement("Executables");
                writer.WriteElementString("TFLocation", Properties.Settings.Default.TFLocation);
                writer.WriteElementString("MergeTool", Properties.Settings.Default.MergeTool.ToString());
                writer.WriteElementString("MergeToolLocation", Properties.Settings.Default.MergeToolLocation);
                writer.WriteEndElement();

                // The context is disposed after all five tables have been read and written.
                using (Entities db = new Entities())
                {
                    writer.WriteStartElement("Branches");

                    foreach (Branch branch in db.Branches.ToList())
                    {
                        writer.WriteStartElement("Branch");
                        writer.WriteElementString("BranchDesc", branch.BranchDesc);
                        writer.WriteElementString("BranchId", branch.BranchId.ToString());
                        writer.WriteElementString("Path", branch.Path);
                        writer.WriteElementString("LocalPath", branch.LocalPath);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                    writer.WriteStartElement("FormConfigurations");
                    foreach (FormConfiguration formConfiguration in db.FormConfigurations.ToList())
                    {
                        writer.WriteStartElement("FormConfiguration");
                        writer.WriteElementString("FormConfigId", formConfiguration.FormConfigId.ToString());
                        writer.WriteElementString("ReportTypeId", formConfiguration.ReportTypeId.ToString());
                        writer.WriteElementString("FormConfigDesc", formConfiguration.FormConfigDesc);
                        writer.WriteElementString("SourceBranchId", formConfiguration.SourceBranchId.ToString());
                        // A null TargetBranchId formats as "", producing an empty element that
                        // LoadSettings reads back as null.
                        writer.WriteElementString("TargetBranchId", formConfiguration.TargetBranchId.ToString());
                        // Produces "True" or "False", which Convert.ToBoolean parses on load.
                        writer.WriteElementString("Baseless", formConfiguration.Baseless.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                    writer.WriteStartElement("ReportConfigurations");
                    foreach (ReportConfiguration reportConfiguration in db.ReportConfigurations.ToList())
                    {
                        writer.WriteStartElement("ReportConfiguration");
                        writer.WriteElementString("ReportConfigId", reportConfiguration.ReportConfigId.ToString());
                        writer.WriteElementString("ReportConfigDesc", reportConfiguration.ReportConfigDesc);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                    writer.WriteStartElement("ReportTabs");
                    foreach (ReportTab reportTabs in db.ReportTabs.ToList())
                    {
                        writer.WriteStartElement("ReportTab");
                        writer.WriteElementString("ReportTabId", reportTabs.ReportTabId.ToString());
                        writer.WriteElementString("ReportConfigId", reportTabs.ReportConfigId.ToString());
                        writer.WriteElementString("ReportTypeId", reportTabs.ReportTypeId.ToString());
                        writer.WriteElementString("ReportTabDesc", reportTabs.ReportTabDesc);
                        writer.WriteElementString("SourceBranchId", reportTabs.SourceBranchId.ToString());
                        writer.WriteElementString("TargetBranchId", reportTabs.TargetBranchId.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                    writer.WriteStartElement("BuildConfigurations");
                    foreach (BuildConfiguration buildConfiguration in db.BuildConfigurations.ToList())
                    {
                        writer.WriteStartElement("BuildConfiguration");
                        writer.WriteElementString("BuildConfigId", buildConfiguration.BuildConfigId.ToString());
                        writer.WriteElementString("BuildConfigDesc", buildConfiguration.BuildConfigDesc);
                        writer.WriteElementString("BranchId", buildConfiguration.BranchId.ToString());
                        writer.WriteElementString("MetadataPath", buildConfiguration.MetadataPath);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                
                writer.WriteEndElement();
                writer.WriteEndDocument();
                // Closing flushes the buffered XML to the file.
                writer.Close();
                
            }
            catch (Exception ex)
            {
                string strErrMsg = String.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(strErrMsg, "Error");
                logger.Error(strErrMsg, ex);
            }
            finally
            {
                // Runs on both the success and error paths. The writer is null only when Create
                // itself threw.
                writer?.Dispose();
            }
        }
        /// <summary>
        /// A first run is detected when authentication is 0 and both the server and database names
        /// are empty. In that case the database is created through master on localhost using
        /// Windows authentication, the new names are saved, and the schema script runs over the
        /// connection string obtained afterwards. Each later block fills one blank setting with a
        /// default.
        /// </summary>
        public void InitSettings() 
        {
            // Scripts mark batch boundaries with this text, because a SqlCommand does not
            // understand the GO separator used by SQL tools. Each piece between markers runs as
            // its own command.
            string[] sep = new string[] { "--Separator" };
            try
            {
                if (Properties.Settings.Default.SQLAuthentication == 0
                    && Properties.Settings.Default.SQLDatabaseServer == "" && Properties.Settings.Default.SQLDatabase == "")
                {
                    using (SqlConnection conn = new SqlConnection("Server=localhost;Database=master;Trusted_Connection=True;"))
                    {
                        conn.Open();

                        using (SqlCommand cmd = new SqlCommand(UtilityFunctions.ReadScript("0001DBCreation.txt"), conn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                        conn.Close();

                    }
                    // Set and saved before GetConnectionString is called for the schema step.
                    Properties.Settings.Default.SQLDatabaseServer = "localhost";
                    Properties.Settings.Default.SQLDatabase = "AOCordova";
                    Properties.Settings.Default.Save();

                    using (SqlConnection conn = new SqlConnection(UtilityFunctions.GetConnectionString()))
                    {
                        conn.Open();
                        // RemoveEmptyEntries drops zero-length pieces, and the Trim check below
                        // skips pieces that contain only whitespace.
                        string[] sqlStmnts = UtilityFunctions.ReadScript("0002DBSchemaCreation.txt").Split(sep, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string stmnt in sqlStmnts)
                        {
                            if (stmnt.Trim().Length > 0)
                            {
                                using (SqlCommand cmd = new SqlCommand(stmnt.Trim(), conn))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                        
                        conn.Close();
                    }
                }
                // The first listed path that exists wins. If none exists, the setting stays empty
                // and is probed again on the next call.
                if (string.IsNullOrEmpty(Properties.Settings.Default.TFLocation)) 
                {
                    List<string> possibleFiles = new List<string>();
                    possibleFiles.Add(@"C:\Program Files\Microsoft Visual Studio\2022\Professional\Common7\IDE\CommonExtensions\Microsoft\TeamFoundation\Team Explorer\TF.exe");
                    possibleFiles.Add(@"C:\Program Files (x86)\Microsoft Visual Studio\2019\Professional\Common7\IDE\CommonExtensions\Microsoft\TeamFoundation\Team Explorer\TF.exe");
                    foreach (string strPossibleFileName in possibleFiles)
                    {
                       
                        if (new FileInfo(strPossibleFileName).Exists)
                        {
                            Properties.Settings.Default.TFLocation = strPossibleFileName;
                            break;
                        }
                    }
                }
                // Probing happens only when the chosen tool is the VisualStudioDiffTool entry and
                // no path is set yet.
                if (Properties.Settings.Default.MergeTool == (int)MergeTools.VisualStudioDiffTool && string.IsNullOrEmpty(Properties.Settings.Default.MergeToolLocation))
                {
                    List<string> possibleFiles = new List<string>();
                    possibleFiles.Add(@"C:\Program Files\Microsoft Visual Studio\2022\Professional\Common7\IDE\CommonExtensions\Microsoft\TeamFoundation\Team Explorer\vsDiffMerge.exe");
                    possibleFiles.Add(@"C:\Program Files (x86)\Microsoft Visual Studio\2019\Professional\Common7\IDE\CommonExtensions\Microsoft\TeamFoundation\Team Explorer\vsDiffMerge.exe");
                    foreach (string strPossibleFileName in possibleFiles)
                    {

                        if (new FileInfo(strPossibleFileName).Exists)
                        {
                            Properties.Settings.Default.MergeToolLocation = strPossibleFileName;
                            break;
                        }
                    }
                }
                // The path is stored even if creating the folder then fails. The exception would
                // skip the Save at the end, so it would not be persisted.
                if (string.IsNullOrEmpty(Properties.Settings.Default.WorkingFolder))
                {
                    string strTempWorkingFolder = "C:\\Cordova";
                    DirectoryInfo workingFolder = new DirectoryInfo(strTempWorkingFolder);
                    Properties.Settings.Default.WorkingFolder = strTempWorkingFolder;
                    if (!workingFolder.Exists)
                    {
                        workingFolder.Create();
                    }
                }
                if (string.IsNullOrEmpty(Properties.Settings.Default.BuildLogFolder))
                {
                    // Built from the working folder. With the default working folder this gives
                    // C:\Cordova\BuildLog. DirectoryInfo.Create does nothing when the folder
                    // already exists.
                    string strTempBuildLogFolder = Properties.Settings.Default.WorkingFolder + "\\BuildLog";
                    DirectoryInfo buildFolder = new DirectoryInfo(strTempBuildLogFolder);
                    Properties.Settings.Default.BuildLogFolder = strTempBuildLogFolder;
                    buildFolder.Create();

                }
                if (string.IsNullOrEmpty(Properties.Settings.Default.ConflictsLogFolder))
                {
                    string strTempConflictsFolder = Properties.Settings.Default.WorkingFolder + "\\ConflictsLog";
                    DirectoryInfo conflictsFolder = new DirectoryInfo(strTempConflictsFolder);
                    Properties.Settings.Default.ConflictsLogFolder = strTempConflictsFolder;
                    conflictsFolder.Create();

                }
                // Checks the candidate directories in order and keeps the first that exists. If
                // none exists, the setting stays empty.
                if (string.IsNullOrEmpty(Properties.Settings.Default.PackagesFolder)) 
                {
                    List<string> possibleFiles = new List<string>();
                    possibleFiles.Add(@"C:\AOSService\PackagesLocalDirectory");
                    possibleFiles.Add(@"K:\AosService\PackagesLocalDirectory");
                    foreach (string strPossibleFileName in possibleFiles)
                    {

                        if (new DirectoryInfo(strPossibleFileName).Exists)
                        {
                            Properties.Settings.Default.PackagesFolder = strPossibleFileName;
                            break;
                        }
                    }

                }
                // A single Save persists all the defaults filled above. The database names were
                // already saved earlier, so they survive even if a later step throws.
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                string strErrMsg = String.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(strErrMsg, "Error");
                logger.Error(strErrMsg, ex);
            }
        }
        /// <summary>
        /// Reads the highest recorded DBVersion and runs every script from the next number up to
        /// iLatestDBVersion. For example, a stored maximum of 2 runs 0003.txt and then 0004.txt,
        /// while a stored 4 runs nothing. Statements are sent one by one without a transaction, so
        /// when one fails, those before it remain applied and the exception goes to the catch.
        /// </summary>
        public void UpgradeDB()
        {
            try
            {
                string[] sep = new string[] { "--Separator" };
                using (SqlConnection conn = new SqlConnection(UtilityFunctions.GetConnectionString()))
                {
                    conn.Open();

                    using (SqlCommand cmd = new SqlCommand("SELECT MAX(DBVersion) FROM DBVersion", conn))
                    {
                        // The highest script number this code will run. Adding a new upgrade
                        // script requires raising this value.
                        int iLatestDBVersion = 4;
                        int iNextDBVersion = Convert.ToInt32(cmd.ExecuteScalar()) + 1;
                        for (int i = iNextDBVersion; i <= iLatestDBVersion; i++) 
                        {
                            // Each script is split on the separator marker, and every non-blank
                            // piece runs as its own command on the same connection.
                            string[] sqlStmnts = UtilityFunctions.ReadScript(PadFileName(i) + ".txt").Split(sep, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string stmnt in sqlStmnts)
                            {
                                if (stmnt.Trim().Length > 0)
                                {
                                    using (SqlCommand cmdTran = new SqlCommand(stmnt.Trim(), conn))
                                    {
                                        cmdTran.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                        
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                string strErrMsg = String.Format("{0} InnerException: {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                MessageBox.Show(strErrMsg, "Error");
                logger.Error(strErrMsg, ex);
            }
        }

        /// <summary>
        /// Left-pads with zeros to four characters, so 3 becomes "0003". Numbers that already have
        /// four or more digits are returned unchanged.
        /// </summary>
        public string PadFileName(int i)
        {
            string sNum = i.ToString();
            while (sNum.Length < 4) 
            {
                sNum = "0" + sNum;
            }
            return sNum;
        }
    }
    
   


}
