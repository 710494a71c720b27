/*
 * Tests D365ModelSorter.GetCustomizedModels against descriptor XML files written into a temporary
 * packages folder. The result leaves out models published by Microsoft Corporation, puts
 * dependencies before the models that use them, drops a dependency whose package holds several
 * descriptors, and throws on a reference cycle.
 */
using System;
using System.IO;
using Cordova.UtilityClasses;
using Xunit;

namespace Cordova.Tests
{
    public class BuildTests : IDisposable
    {
        /// <summary>
        /// The Guid gives each test its own folder, because xUnit builds a new instance for every
        /// test.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "CordovaPackages" + Guid.NewGuid().ToString("N"));

        public BuildTests()
        {
            Directory.CreateDirectory(root);
            // The sorter finds its descriptors through this setting, so it must be set before any
            // test runs.
            Properties.Settings.Default.PackagesFolder = root;
        }

        public void Dispose() => Directory.Delete(root, true);

        // D365ModelSorter joins with "\\": on Linux "X\\Descriptor" is one name, while XmlDocument.Load reads
        // its path as a URI, where "\\" is "/". So the descriptor is written at all three paths (one file on Windows).
        private void AddModel(string name, string publisher, params string[] references)
        {
            // Each reference becomes a string element in the d2p1 ("arrays") namespace under
            // ModuleReferences.
            string refs = string.Concat(Array.ConvertAll(references, r => "<d2p1:string>" + r + "</d2p1:string>"));
            string xml = "<AxModelInfo><Description>" + name + " model</Description><ModuleReferences xmlns:d2p1=\"arrays\">"
                + refs + "</ModuleReferences><Name>" + name + "</Name><Publisher>" + publisher + "</Publisher></AxModelInfo>";
            string dir = Directory.CreateDirectory(Path.Combine(root, name, "Descriptor")).Parent.FullName;
            string descriptor = Directory.CreateDirectory(dir + "\\Descriptor").FullName;
            foreach (string file in new[] { Path.Combine(descriptor, name + ".xml"), descriptor + "\\" + name + ".xml", Path.Combine(dir, "Descriptor", name + ".xml") })
                File.WriteAllText(file, xml);
        }

        [Fact]
        public void CustomizedModelsComeDependenciesFirst()
        {
            AddModel("ApplicationSuite", "Microsoft Corporation", "ApplicationPlatform");
            AddModel("ContosoMS", "Microsoft Corporation", "ApplicationSuite");
            AddModel("CustAlpha", "Fabrikam", "CustBeta", "ApplicationSuite");
            AddModel("CustBeta", "Fabrikam", "CustGamma", "ContosoMS");
            AddModel("CustGamma", "Fabrikam", "ApplicationSuite");

            // CustAlpha needs CustBeta and CustBeta needs CustGamma, so the order is Gamma, Beta,
            // Alpha; the Microsoft models are absent.
            Assert.Equal(new[] { "CustGamma", "CustBeta", "CustAlpha" }, new D365ModelSorter().GetCustomizedModels());
        }

        [Fact]
        public void DependencyOnPackageWithSeveralModelsIsLeftOut()
        {
            AddModel("CustAlpha", "Fabrikam", "CustMulti");
            AddModel("CustMulti", "Fabrikam");
            // A second descriptor in CustMulti's folder makes that package hold two models, so
            // CustMulti is dropped and only CustAlpha is left.
            File.WriteAllText(Path.Combine(root, "CustMulti\\Descriptor", "CustMultiTests.xml"), "<AxModelInfo><Name>CustMultiTests</Name></AxModelInfo>");

            Assert.Equal(new[] { "CustAlpha" }, new D365ModelSorter().GetCustomizedModels());
        }

        [Fact]
        public void DependencyCycleIsReported()
        {
            AddModel("CustA", "Fabrikam", "CustB");
            AddModel("CustB", "Fabrikam", "CustA");

            // CustA and CustB reference each other, so there is no valid order.
            Assert.Throws<InvalidOperationException>(() => new D365ModelSorter().GetCustomizedModels());
        }
    }
}
