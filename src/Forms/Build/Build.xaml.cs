/*
 * Lists the models that D365ModelSorter.GetCustomizedModels returns and compiles the checked ones
 * with xppc.exe. Window_Loaded reads the build configuration's title and metadata path from the
 * database, reads each model's descriptor XML for its description and references, fills models and
 * binds it to grdMain. cmdBuild_Click runs xppc.exe for each checked model in turn, parses each
 * log through ReadErrors and gathers all errors into one list, shown in a BuildErrors window or
 * replaced by a success message. Window_Loaded has to run first, since the build reads the
 * metadataPath and models it fills.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using Cordova.DB;
using Cordova.Forms.BuildErrors;
using Cordova.UtilityClasses;
using log4net;

namespace Cordova.Forms.Build
{
    public partial class Build : System.Windows.Window
    {
        private readonly int buildConfigurationId;
        private string metadataPath;
        /// <summary>
        /// The same list is the grid's items source and the build's input, so ticking a checkbox
        /// changes Checked on these objects.
        /// </summary>
        private List<Model> models = new List<Model>();

        public Build(int buildConfigurationId)
        {
            InitializeComponent();
            this.buildConfigurationId = buildConfigurationId;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                using (Entities db = new Entities())
                {
                    var buildConfiguration = db.BuildConfigurations.Find(buildConfigurationId);
                    Title = "Build - " + buildConfiguration.BuildConfigDesc;
                    metadataPath = buildConfiguration.MetadataPath;
                }
                D365ModelSorter sorter = new D365ModelSorter();
                foreach (string name in sorter.GetCustomizedModels())
                {
                    XmlDocument xDoc = new XmlDocument();
                    // Loads the first .xml file in <PackagesFolder>\<name>\Descriptor; any other
                    // .xml files there are not read.
                    xDoc.Load(new DirectoryInfo(Path.Combine(Properties.Settings.Default.PackagesFolder, name, "Descriptor")).GetFiles("*.xml")[0].FullName);
                    XmlNode references = sorter.getNode(xDoc.DocumentElement, "ModuleReferences");
                    models.Add(new Model
                    {
                        Checked = true,
                        Name = name,
                        Description = sorter.getNodeStr(xDoc.DocumentElement, "Description"),
                        References = string.Join(", ", references.ChildNodes.Cast<XmlNode>().Select(x => x.InnerText))
                    });
                }
                DataGridViewColumns dataGridView = new DataGridViewColumns(grdMain, SelectionMode.Single);
                dataGridView.AddCheckBoxCol("Build", "Checked");
                dataGridView.AddROTextCol("Model", "Name");
                dataGridView.AddROTextCol("Description", "Description");
                dataGridView.AddROTextCol("References", "References");
                grdMain.ItemsSource = models;
                Mouse.OverrideCursor = null;
            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
        }

        private void cmdBuild_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Pushes a pending checkbox edit into its Model, so a box ticked just before the
                // click is counted.
                grdMain.CommitEdit();
                string packages = Properties.Settings.Default.PackagesFolder;
                List<BuildError> errors = new List<BuildError>();
                foreach (Model model in models.Where(x => x.Checked))
                {
                    string log = Path.Combine(Properties.Settings.Default.BuildLogFolder, model.Name + ".log");
                    if (File.Exists(log))
                        File.Delete(log); // an old log would pass for this build's result
                    // For model M and packages folder P this compiles into P\M\bin, takes
                    // references and compiler metadata from P and writes the log to
                    // <BuildLogFolder>\M.log.
                    string arguments = $"-metadata=\"{metadataPath}\" -compilermetadata=\"{packages}\" -modelmodule=\"{model.Name}\" " +
                        $"-output=\"{Path.Combine(packages, model.Name, "bin")}\" -referenceFolder=\"{packages}\" -log=\"{log}\"";
                    using (Process xppc = Process.Start(new ProcessStartInfo(Path.Combine(packages, "bin", "xppc.exe"), arguments) { UseShellExecute = false, CreateNoWindow = true }))
                    {
                        // Models are built one at a time on the UI thread, so the window stays
                        // blocked until every selected compile has ended.
                        xppc.WaitForExit();
                        List<BuildError> modelErrors = ReadErrors(model.Name, log);
                        // A failed exit with nothing parsed from the log still yields one error
                        // pointing at the log file, so the failure is not reported as success.
                        if (modelErrors.Count == 0 && xppc.ExitCode != 0)
                            modelErrors.Add(new BuildError { Model = model.Name, Path = log, Message = "xppc.exe exited with code " + xppc.ExitCode + "." });
                        errors.AddRange(modelErrors);
                    }
                }
                Mouse.OverrideCursor = null;
                if (errors.Count > 0)
                    new BuildErrors.BuildErrors(errors) { Owner = this }.Show();
                else
                    MessageBox.Show("Build completed without errors.", "Build");
            }
            catch (Exception l_exc)
            {
                Mouse.OverrideCursor = null;
                string errString = string.Format("{0} InnerException: {1}", l_exc.Message, l_exc.InnerException != null ? l_exc.InnerException.Message : "");
                MessageBox.Show(errString, "Error");
                logger.Error(errString, l_exc);
            }
        }

        // Assumed xppc -log format: an error is a line holding "Error: <element path>: <message>", e.g.
        // "Compile Fatal Error: dynamics://Class/MyClass/Method/run: [(12,5),(12,20)]: The name 'x' is not defined."
        private static List<BuildError> ReadErrors(string model, string log)
        {
            List<BuildError> errors = new List<BuildError>();
            // A missing log gives no errors here; the caller then falls back on the exit code.
            if (File.Exists(log))
            {
                foreach (string line in File.ReadLines(log).Where(x => x.Contains("Error: ")))
                {
                    string text = line.Substring(line.IndexOf("Error: ") + 7);
                    int i = text.IndexOf(": ");
                    // A line with no ": " after the marker keeps its whole text as the message and
                    // gets an empty path.
                    errors.Add(new BuildError { Model = model, Path = i < 0 ? "" : text.Substring(0, i), Message = i < 0 ? text : text.Substring(i + 2) });
                }
            }
            return errors;
        }

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
