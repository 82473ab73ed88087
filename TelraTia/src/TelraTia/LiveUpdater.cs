/*
 * Downloads a zip package from the URL in the first argument into a Temp folder under the startup
 * directory, then unpacks it there and copies the result over the startup directory. The chain is
 * event-driven: the constructor starts the async download, and the download-completed handler
 * kills processes named like the second argument and starts the background worker. The worker
 * extracts and copies, and its completion handler launches the second argument as a program and
 * ends the whole process. Progress and status text go to the form's controls, and any failure
 * along the way is passed to clsErrorWrite.
 */
namespace TelraTia
{
    #region [ Imports ]
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using System.Collections.Generic;
    #endregion

    public class LiveUpdater : System.Windows.Forms.Form
    {
        #region [ Declarations ]
        private System.ComponentModel.IContainer components = null;
        private WebClient webClient;
        /// <summary>
        /// Package URL from args[0]; its file name becomes the local zip name.
        /// </summary>
        private Uri oURI;
        /// <summary>
        /// Temp folder under the startup path, which holds both the downloaded zip and the
        /// extracted files until they are copied out.
        /// </summary>
        private string sDir;
        private string sFileWithFullPath;
        BackgroundWorker oBgWorker;
        /// <summary>
        /// Program named by args[1]; its extension-less name selects the processes to kill, and the
        /// full value is passed to Process.Start at the end.
        /// </summary>
        String sRestartExeName = "";
        private Button buttonAdv1;
        private TextBox richTextBox1;
        private Label lblPercentage;
        private ProgressBar progressBar1;

        /// <summary>
        /// Started just before the download so the progress handler can divide bytes received by
        /// elapsed seconds.
        /// </summary>
        private System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        #endregion

        #region [ Constructor ]
        public LiveUpdater(string[] args)
        {
            try
            {
                #region [ Load Arguments ]
                // A missing argument throws here, before InitializeComponent, so the catch below
                // logs it and shows the message while the form has no controls yet.
                string sURL = args[0];
                sRestartExeName = args[1];
                #endregion

                InitializeComponent();

                progressBar1.Value = 1;

                oBgWorker = new BackgroundWorker();
                oBgWorker.DoWork += new DoWorkEventHandler(oBgWorker_DoWork);
                oBgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(oBgWorker_RunWorkerCompleted);
                oBgWorker.ProgressChanged += new ProgressChangedEventHandler(oBgWorker_ProgressChanged);
                oBgWorker.WorkerSupportsCancellation = true;
                oBgWorker.WorkerReportsProgress = true;
                // The BackgroundWorker and WebClient events update controls directly, and this
                // setting lets those calls run without a cross-thread check.
                CheckForIllegalCrossThreadCalls = false;

                oURI = new Uri(sURL);
                sDir = System.Windows.Forms.Application.StartupPath + "\\Temp";
                sFileWithFullPath = sDir + "\\" + Path.GetFileName(sURL);

                // Any old Temp folder is removed first so leftovers from an earlier run are not
                // copied into the startup folder; if the delete fails, the error is ignored and
                // the existing folder is reused.
                if (Directory.Exists(sDir))
                {
                    try
                    {
                        Directory.Delete(sDir, true);
                    }
                    catch (Exception EX)
                    {
                    }
                }

                Directory.CreateDirectory(sDir);

                webClient = new WebClient();
                webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);

                richTextBox1.AppendText("Downloading...Please wait\n");
                richTextBox1.AppendText("===========================================\n");
                richTextBox1.Refresh();System.Windows.Forms.Application.DoEvents();
                sw.Start();
                // Returns at once; webClient_DownloadProgressChanged and
                // webClient_DownloadFileCompleted drive the rest.
                webClient.DownloadFileAsync(oURI, sFileWithFullPath);
            }
            catch (Exception Ex)
            {
                clsErrorWrite.WriteLogFiles(Ex);

                MessageBox.Show(this, "Updater Loading Error.", "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        #endregion

        #region [ Events ]
        private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            progressBar1.Value = e.ProgressPercentage;
            // Example: 512000 bytes after 2 seconds gives 250.00 KB/S. The KB totals use integer
            // division, so 1500 bytes shows as "1.00 KB".
            lblPercentage.Text = string.Format("{0} KB/S ({1}%)  {2}", (e.BytesReceived / 1024d / sw.Elapsed.TotalSeconds).ToString("0.00"), e.ProgressPercentage, ((e.BytesReceived / 1024).ToString("0.00") + " KB of " + (e.TotalBytesToReceive / 1024).ToString("0.00") + " KB"));
            System.Windows.Forms.Application.DoEvents();
        }
        private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // Reset stops the stopwatch and clears it to zero.
                sw.Reset();
                if (e.Error == null)
                {
                    richTextBox1.AppendText("Download completed successfully.\n");
                    richTextBox1.AppendText("===========================================\n");
                    richTextBox1.Refresh();System.Windows.Forms.Application.DoEvents();

                    #region [ Close Running Process ]
                    Process[] processes = Process.GetProcesses();
                    foreach (Process p in processes)
                    {
                        // Compares names case-insensitively without the extension, so "App.exe"
                        // kills every process named "app". If Kill throws, the outer catch logs
                        // the error and the worker is never started.
                        if (p.ProcessName.ToLower() == Path.GetFileNameWithoutExtension(sRestartExeName).ToLower()) p.Kill();
                    }
                    #endregion

                    // Kill does not wait for the process to exit, so this blocks the UI thread for
                    // two seconds before extraction begins.
                    Thread.Sleep(2000);
                    // Only reached on a successful download; a failed or cancelled download leaves
                    // the form open until Cancel is pressed.
                    oBgWorker.RunWorkerAsync();
                }
                else if (!e.Cancelled && e.Error != null)
                {
                    richTextBox1.AppendText("Failed to update : " + e.Error + "\n");
                    richTextBox1.AppendText("===========================================\n");
                    richTextBox1.Refresh();System.Windows.Forms.Application.DoEvents();
                }
                if (e.Cancelled)
                {
                    richTextBox1.AppendText("Canceled to update : " + e.Error + "\n");
                    richTextBox1.AppendText("===========================================\n");
                    richTextBox1.Refresh();System.Windows.Forms.Application.DoEvents();
                }
            }
            catch (Exception Ex) {
                clsErrorWrite.WriteLogFiles(Ex);
            }
        }
        private void oBgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }
        /// <summary>
        /// Runs on a worker thread, so control updates go through Invoke, which blocks until the UI
        /// thread has run them. A caught exception is stored in e.Result, which
        /// oBgWorker_RunWorkerCompleted reads as the failure flag.
        /// </summary>
        private void oBgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(1000);
            this.Invoke((MethodInvoker)delegate
            {
                lblPercentage.Text = "";
                progressBar1.Value = 0;

                richTextBox1.AppendText("Updating system, Please wait...\n");
                richTextBox1.AppendText("===========================================\n");
                richTextBox1.Refresh();System.Windows.Forms.Application.DoEvents();
            });

            ICSharpCode.SharpZipLib.Zip.ZipInputStream zipinputstream = null;
            System.IO.FileStream streamWriter = null;
            try
            {
                zipinputstream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(System.IO.File.OpenRead(sFileWithFullPath));

                ICSharpCode.SharpZipLib.Zip.ZipEntry ent;                
                // GetNextEntry returns null after the last entry. Reading from zipinputstream
                // returns the current entry's uncompressed bytes.
                while ((ent = zipinputstream.GetNextEntry()) != null)
                {
                    string directoryName = sDir;
                    string pathToCreate;

                    string fileName = Path.GetFileName(ent.Name);

                    if (directoryName != "")
                    {
                        System.IO.Directory.CreateDirectory(directoryName);
                    }
                    // Directory entries have an empty file name and are skipped; their folders are
                    // created when a file inside them is written.
                    if (fileName != String.Empty)
                    {
                        pathToCreate = directoryName + "\\" + ent.Name;
                        // Strips a space that follows a separator, so "Temp\ a.dll" becomes
                        // "Temp\a.dll".
                        pathToCreate = pathToCreate.Replace("\\ ", "\\");
                        string baseFullPath = Path.GetFullPath(directoryName).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                        pathToCreate = Path.GetFullPath(pathToCreate);
                        // After GetFullPath resolves any ".." segments, an entry whose path falls
                        // outside the Temp folder is skipped. For example, "..\x.dll" resolves
                        // next to Temp and is not written.
                        if (!pathToCreate.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
                            continue;
                        string entryDirectory = Path.GetDirectoryName(pathToCreate);
                        if (!Directory.Exists(entryDirectory))
                            Directory.CreateDirectory(entryDirectory);

                        streamWriter = System.IO.File.Create(pathToCreate);

                        int size = 5048;
                        byte[] data = new byte[size];
                        // Copies in 5048-byte chunks until Read returns 0 at the end of the entry.
                        while (true)
                        {
                            size = zipinputstream.Read(data, 0, data.Length);
                            if (size > 0)
                            {
                                streamWriter.Write(data, 0, size);
                            }
                            else
                            {
                                break;
                            }
                        }

                        streamWriter.Close();
                    }
                }

                zipinputstream.Close();

                // The zip sits inside Temp, so it is deleted before CopyAll to keep it out of the
                // startup folder.
                System.IO.File.Delete(sFileWithFullPath);

                CopyAll(new DirectoryInfo(sDir), new DirectoryInfo(Application.StartupPath));
                Thread.Sleep(3000);
                System.IO.Directory.Delete(sDir, true);
            }
            catch (Exception ex)
            {
                this.Invoke((MethodInvoker)delegate
                {
                    richTextBox1.AppendText("Error In Updating system : " + ex.Message + "\n");
                    richTextBox1.AppendText("===========================================\n");
                    richTextBox1.Refresh();System.Windows.Forms.Application.DoEvents();
                });
                clsErrorWrite.WriteLogFiles(ex);
                e.Result = ex;
            }
            finally
            {
                if (streamWriter != null) streamWriter.Close();
                if (zipinputstream != null) zipinputstream.Close();
            }
        }
        /// <summary>
        /// Mirrors source into target recursively and overwrites same-named files. A file that
        /// cannot be copied, for example because it is locked, is logged and skipped while the
        /// others continue. A failure on a whole folder is logged and shown in a message box, and
        /// the rest of that level is abandoned.
        /// </summary>
        public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            try
            {
                if (!Directory.Exists(target.FullName))
                {
                    Directory.CreateDirectory(target.FullName);
                }

                // Copy each file into it's new directory.
                foreach (FileInfo fi in source.GetFiles())
                {
                    try
                    {
                        fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
                    }
                    catch (Exception ex) { clsErrorWrite.WriteLogFiles(ex); }
                }
                // Copy each subdirectory using recursion.
                foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
                {
                    // CreateSubdirectory returns the existing folder if it is already there, so
                    // nested folders merge into the target.
                    DirectoryInfo nextTargetSubDir =
                        target.CreateSubdirectory(diSourceSubDir.Name);
                    CopyAll(diSourceSubDir, nextTargetSubDir);
                }
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
                MessageBox.Show("Error in copying file to working directory...", "Message", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
        }
        /// <summary>
        /// Runs after DoWork whether or not it succeeded. The success line is written only when
        /// DoWork stored no exception, but the program in args[1] is started and the process exits
        /// in both cases.
        /// </summary>
        private void oBgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                System.Windows.Forms.Application.DoEvents();
                if (e.Error == null && e.Result == null)
                {
                    richTextBox1.AppendText("Operation completed successfully ...\n");
                    richTextBox1.AppendText("===========================================\n");
                }
                richTextBox1.Refresh();System.Windows.Forms.Application.DoEvents();

                Thread.Sleep(2000);
            }
            catch (Exception ex)
            { clsErrorWrite.WriteLogFiles(ex); }
            try
            {
                // If starting the program fails, the user is told to start it by hand;
                // Environment.Exit then ends the updater either way.
                Process.Start(sRestartExeName);
            }
            catch (Exception ex)
            {
                clsErrorWrite.WriteLogFiles(ex);
                MessageBox.Show(this, "You can start program now.", "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            Environment.Exit(0);
        }
        private void richTextBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Setting KeyChar to '\0' discards the typed character.
            e.KeyChar = '\0';
        }
        #endregion

        private void LiveUpdater_Click(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Cancel removes Temp, ignoring failures, and ends the process, which also stops any
        /// download or extraction still running.
        /// </summary>
        private void btn_Close_Click(object sender, EventArgs e)
        {
            try
            {
                System.IO.Directory.Delete(sDir, true);
            }
            catch (Exception ax) { }
            Environment.Exit(0);
        }

        #region [ Dispose ]
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region [ Design Code ]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LiveUpdater));
            this.buttonAdv1 = new System.Windows.Forms.Button();
            this.richTextBox1 = new System.Windows.Forms.TextBox();
            this.lblPercentage = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // buttonAdv1
            // 
            this.buttonAdv1.Location = new System.Drawing.Point(317, 139);
            this.buttonAdv1.Name = "buttonAdv1";
            this.buttonAdv1.Size = new System.Drawing.Size(51, 23);
            this.buttonAdv1.TabIndex = 70;
            this.buttonAdv1.Text = "Cancel";
this.buttonAdv1.Click += new System.EventHandler(this.btn_Close_Click);
            // 
            // richTextBox1
            // 
            this.richTextBox1.BackColor = System.Drawing.Color.White;
            this.richTextBox1.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.richTextBox1.Enabled = false;
            this.richTextBox1.Location = new System.Drawing.Point(5, 2);
            this.richTextBox1.Multiline = true;
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new System.Drawing.Size(363, 118);
            this.richTextBox1.TabIndex = 69;
            this.lblPercentage.AutoSize = true;
            this.lblPercentage.BackColor = System.Drawing.Color.Transparent;
            this.lblPercentage.Location = new System.Drawing.Point(2, 123);
            this.lblPercentage.Name = "lblPercentage";
            this.lblPercentage.Size = new System.Drawing.Size(161, 13);
            this.lblPercentage.TabIndex = 72;
            this.lblPercentage.Text = "Starting download, Please wait...";
            this.lblPercentage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.progressBar1.Location = new System.Drawing.Point(5, 139);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(311, 23);
            this.progressBar1.TabIndex = 73;
            // 
            // LiveUpdater
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(371, 163);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.lblPercentage);
            this.Controls.Add(this.buttonAdv1);
            this.Controls.Add(this.richTextBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LiveUpdater";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Software Updater";
this.Click += new System.EventHandler(this.LiveUpdater_Click);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
