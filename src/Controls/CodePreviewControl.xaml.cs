/*
 * Displays a script in a syntax editor with a status line, and lets the user save it, copy it to
 * the clipboard or run it. The constructor keeps the script text and a name; the save and run
 * handlers both build a file name from that name plus a timestamp and a .cmd extension. Running
 * writes the script into the configured working folder, starts it there as a process, waits for it
 * to end and then deletes the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Cordova.Properties;
using Microsoft.IdentityModel.Tokens;
using Telerik.Windows.Controls;
using Telerik.Windows.SyntaxEditor.Core.Text;

namespace Cordova.Controls
{
    public partial class CodePreviewControl : UserControl
    {
        /// <summary>
        /// Text given to the constructor; save, copy and run all use this field rather than the
        /// editor's document.
        /// </summary>
        private string code;
        private string statusBarText;
        private string controlName;

        public CodePreviewControl(string code, string controlName, string statusBarText)
        {
            InitializeComponent();

            this.code = code;
            this.controlName = controlName;

            txtMain.Document = new TextDocument(code);
            this.statusBarText = statusBarText;
            this.lblStatusBar.Text = statusBarText;
        }

        private void cmdSave_Click(object sender, RoutedEventArgs e)
        {
            RadSaveFileDialog saveFileDialog = new RadSaveFileDialog();
            saveFileDialog.InitialDirectory = Properties.Settings.Default.WorkingFolder; 
            
            // Spaces become underscores, then each invalid file-name character is replaced by an
            // underscore via split and join, so "Merge A:B" gives "Merge_A_B".
            string fileName = controlName.Replace(" ", "_");

            //Remove illegal characters
            fileName = string.Join("_", fileName.Split(Path.GetInvalidFileNameChars()));

            // The timestamp uses hyphens and an underscore, so it adds no characters that are
            // invalid in a file name.
            saveFileDialog.FileName = fileName + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".cmd";

            saveFileDialog.ShowDialog();
          

            // DialogResult is true only when the user confirmed a file; on cancel nothing is
            // written.
            if (saveFileDialog.DialogResult == true)
            {                
                File.WriteAllText(saveFileDialog.FileName, code);
            }
        }

        private void cmdCopy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(code);
        }

        private void cmdExecute_Click(object sender, RoutedEventArgs e)
        {
            // A missing or empty working folder stops the run before any file is written.
            if (Properties.Settings.Default.WorkingFolder.IsNullOrEmpty() || !Directory.Exists(Properties.Settings.Default.WorkingFolder))
            {
                MessageBox.Show("Working folder hasn't been configured properly. Please check the 'Folders' tab in 'General settings'.");
                return;
            }

            string fileName = controlName.Replace(" ", "_");

            //Remove illegal characters
            fileName = string.Join("_", fileName.Split(System.IO.Path.GetInvalidFileNameChars()));

            // The same name rule as saving, so a run and a save made in the same second get
            // identical names.
            fileName = fileName + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".cmd";

            //Write script into file 
            File.WriteAllText(Properties.Settings.Default.WorkingFolder + "\\" + fileName, code);

            try
            {
                using (Process cmd = new Process())
                {
                    // Redirecting standard output requires UseShellExecute to be false; the output
                    // is read to the end and discarded before WaitForExit, so the script cannot
                    // block on a full output pipe.
                    cmd.StartInfo.UseShellExecute = false;
                    cmd.StartInfo.WorkingDirectory = Properties.Settings.Default.WorkingFolder;
                    cmd.StartInfo.FileName = Properties.Settings.Default.WorkingFolder + "\\" + fileName;
                    cmd.StartInfo.RedirectStandardOutput = true;

                    cmd.Start();
                    cmd.StandardOutput.ReadToEnd();
                    cmd.WaitForExit();
                }
            }
            finally
            {
                // Runs even when starting the process throws, so the temporary script file is
                // removed in both cases.
                FileInfo fi = new FileInfo(Properties.Settings.Default.WorkingFolder + "\\" + fileName);

                fi.Delete();
            }
        }
    }
}
