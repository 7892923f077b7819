/*
 * Installs an embedded portable application onto a removable drive and then launches it from
 * there. The constructor reads command-line switches and loads the localized UI texts. The enabled
 * startup timer then ends running DssMoverPortable processes and looks for the first removable
 * drive whose SYSTEM\ghconf.ini marks a compatible device. That drive goes to a BackgroundWorker,
 * which streams each embedded resource to its paired destination path. The worker and the UI
 * thread share Log, StatusText, CurrentByteCount and the CancelCopyAction flag; a second timer
 * copies them into the controls and offers a restart after a cancel or error.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Globalization;

namespace DSSMoverPortableWizard {
    public partial class DSSMoverPortableWizard : Form {
        /// <summary>
        /// The button captions are set from the loaded texts, so if no text source is found they
        /// become empty strings rather than keeping the designer captions.
        /// </summary>
        public DSSMoverPortableWizard() {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the bar; the maximum equals
            // TotalFileSize so CurrentByteCount can be shown directly as the bar value.
            ProgressBarCopyAction.Maximum = TotalFileSize;
            // StatusText is still empty at this point, so the first log entry holds only the start
            // time.
            Log += System.DateTime.Now.ToLongTimeString() + " " + StatusText + "\r\n";
            LoadApplicationText();
            StatusText = STATUS_SEARCHING_DEVICE;
            ButtonCancelCopyAction.Text = BUTTON_CANCEL_COPYING;
            ButtonStartCopyAction.Text = BUTTON_START_COPYING;
        }


        /// <summary>
        /// Reads the command-line switches and fills the STATUS_ and BUTTON_ fields from a text
        /// split into &lt;collection language="XX"&gt; sections of key = value; entries. A field
        /// whose key, '=' or ';' is not found keeps its empty default, and any exception while
        /// reading is only logged.
        /// </summary>
        private void LoadApplicationText() {
            // Builds the section tag from the current culture, e.g. a German culture gives
            // <collection language="DE">.
            string applicationLanguage = "<collection language=\"" + CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToUpper() + "\">"; // <- Default language, can be overwritten by commandline parameter

            // GetCommandLineArgs also returns the program path as its first element, which matches
            // none of the switches; a later -lang: argument overrides an earlier one.
            foreach (string arg in Environment.GetCommandLineArgs()) {
                if (arg.StartsWith("-lang:")) {
                    // The code after -lang: is used as given, without upper-casing, so -lang:fr
                    // only matches a section written as language="fr".
                    applicationLanguage = "<collection language=\"" + arg.Replace("-lang:", "") + "\">";
                }
                else {
                    if (arg == "-ignoredevicetype") { IgnoreDeviceType = true; }
                    else { if (arg == "-log") { WriteLogFile = true; } }
                }
            }
            string applicationTextFile = "";
            {
                string file = "DSSMoverPortableWizard.ApplicationText.txt";
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(file);
                // The relative file name is resolved against the current working directory, and
                // that file takes precedence; the embedded resource is read only when the file is
                // absent. With neither present, all texts stay empty.
                if (stream != null || System.IO.File.Exists("ApplicationText.txt")) {
                    try {
                        if (System.IO.File.Exists("ApplicationText.txt")) {
                            applicationTextFile = System.IO.File.ReadAllText("ApplicationText.txt"); // <- Use text source file instead of embeded file (If the file still exists next to this executable)
                        }
                        else {
                            StreamReader reader = new StreamReader(stream);
                            applicationTextFile = reader.ReadToEnd();
                            reader.Close();
                        }
                        // The search runs over the whole text, so the section tag must match
                        // exactly, including its quotes and spacing.
                        int languageStart = applicationTextFile.IndexOf(applicationLanguage);
                        // Falls back to the EN section when the requested language has none; if EN
                        // is also missing, nothing is parsed.
                        if (languageStart < 0) {
                            applicationLanguage = "<collection language=\"EN\">";
                            languageStart = applicationTextFile.IndexOf(applicationLanguage);
                        }
                        if (languageStart >= 0) {
                            int languageEnd = applicationTextFile.IndexOf("</collection>", languageStart);
                            if (languageEnd > 0) {
                                // Keeps only the section from its opening tag up to, but not
                                // including, </collection>, so the key lookups below cannot reach
                                // another language.
                                applicationTextFile = applicationTextFile.Substring(languageStart, languageEnd - languageStart);
                                // The section text starts with the collection tag, so a key is
                                // never at index 0 and the > 0 test only rejects a missing key.
                                // IndexOf returning -1 for '=' makes firstPos 0, which the next
                                // test rejects; the value then runs up to the next ';'.
                                int firstPos = applicationTextFile.IndexOf("STATUS_SEARCHING_DEVICE");
                                if (firstPos > 0) {
                                    firstPos = applicationTextFile.IndexOf("=", firstPos) + 1;
                                    if (firstPos > 0) {
                                        int endPos = applicationTextFile.IndexOf(";", firstPos);
                                        if (endPos > 0) {
                                            STATUS_SEARCHING_DEVICE = applicationTextFile.Substring(firstPos, endPos - firstPos);
                                            STATUS_SEARCHING_DEVICE = STATUS_SEARCHING_DEVICE.Trim();
                                            // All double quotes are removed, including any inside
                                            // the value, and only after trimming, so spaces
                                            // enclosed in the quotes survive.
                                            STATUS_SEARCHING_DEVICE = STATUS_SEARCHING_DEVICE.Replace("\"", "");
                                        }
                                    }
                                }
                                // Example: STATUS_COPYING_FILES = "Copying to "; trims to "Copying
                                // to " and then loses its quotes, keeping the trailing space that
                                // separates it from the drive name appended in the startup search.
                                firstPos = applicationTextFile.IndexOf("STATUS_COPYING_FILES");
                                if (firstPos > 0) {
                                    firstPos = applicationTextFile.IndexOf("=", firstPos) + 1;
                                    if (firstPos > 0) {
                                        int endPos = applicationTextFile.IndexOf(";", firstPos);
                                        if (endPos > 0) {
                                            STATUS_COPYING_FILES = applicationTextFile.Substring(firstPos, endPos - firstPos);
                                            STATUS_COPYING_FILES = STATUS_COPYING_FILES.Trim();
                                            STATUS_COPYING_FILES = STATUS_COPYING_FILES.Replace("\"", "");
                                        }
                                    }
                                }
                                firstPos = applicationTextFile.IndexOf("STATUS_ERROR_COPYING");
                                if (firstPos > 0) {
                                    firstPos = applicationTextFile.IndexOf("=", firstPos) + 1;
                                    if (firstPos > 0) {
                                        int endPos = applicationTextFile.IndexOf(";", firstPos);
                                        if (endPos > 0) {
                                            STATUS_ERROR_COPYING = applicationTextFile.Substring(firstPos, endPos - firstPos);
                                            STATUS_ERROR_COPYING = STATUS_ERROR_COPYING.Trim();
                                            STATUS_ERROR_COPYING = STATUS_ERROR_COPYING.Replace("\"", "");
                                        }
                                    }
                                }
                                firstPos = applicationTextFile.IndexOf("STATUS_CANCELLING_COPYING");
                                if (firstPos > 0) {
                                    firstPos = applicationTextFile.IndexOf("=", firstPos) + 1;
                                    if (firstPos > 0) {
                                        int endPos = applicationTextFile.IndexOf(";", firstPos);
                                        if (endPos > 0) {
                                            STATUS_CANCELLING_COPYING = applicationTextFile.Substring(firstPos, endPos - firstPos);
                                            STATUS_CANCELLING_COPYING = STATUS_CANCELLING_COPYING.Trim();
                                            STATUS_CANCELLING_COPYING = STATUS_CANCELLING_COPYING.Replace("\"", "");
                                        }
                                    }
                                }
                                firstPos = applicationTextFile.IndexOf("STATUS_MISSING_DEVICE");
                                if (firstPos > 0) {
                                    firstPos = applicationTextFile.IndexOf("=", firstPos) + 1;
                                    if (firstPos > 0) {
                                        int endPos = applicationTextFile.IndexOf(";", firstPos);
                                        if (endPos > 0) {
                                            STATUS_MISSING_DEVICE = applicationTextFile.Substring(firstPos, endPos - firstPos);
                                            STATUS_MISSING_DEVICE = STATUS_MISSING_DEVICE.Trim();
                                            STATUS_MISSING_DEVICE = STATUS_MISSING_DEVICE.Replace("\"", "");
                                        }
                                    }
                                }
                                firstPos = applicationTextFile.IndexOf("STATUS_COPYING_CANCELLED");
                                if (firstPos > 0) {
                                    firstPos = applicationTextFile.IndexOf("=", firstPos) + 1;
                                    if (firstPos > 0) {
                                        int endPos = applicationTextFile.IndexOf(";", firstPos);
                                        if (endPos > 0) {
                                            STATUS_COPYING_CANCELLED = applicationTextFile.Substring(firstPos, endPos - firstPos);
                                            STATUS_COPYING_CANCELLED = STATUS_COPYING_CANCELLED.Trim();
                                            STATUS_COPYING_CANCELLED = STATUS_COPYING_CANCELLED.Replace("\"", "");
                                        }
                                    }
                                }
                                firstPos = applicationTextFile.IndexOf("STATUS_COPYING_SUCCESSFUL");
                                if (firstPos > 0) {
                                    firstPos = applicationTextFile.IndexOf("=", firstPos) + 1;
                                    if (firstPos > 0) {
                                        int endPos = applicationTextFile.IndexOf(";", firstPos);
                                        if (endPos > 0) {
                                            STATUS_COPYING_SUCCESSFUL = applicationTextFile.Substring(firstPos, endPos - firstPos);
                                            STATUS_COPYING_SUCCESSFUL = STATUS_COPYING_SUCCESSFUL.Trim();
                                            STATUS_COPYING_SUCCESSFUL = STATUS_COPYING_SUCCESSFUL.Replace("\"", "");
                                        }
                                    }
                                }
                                firstPos = applicationTextFile.IndexOf("BUTTON_CANCEL_COPYING");
                                if (firstPos > 0) {
                                    firstPos = applicationTextFile.IndexOf("=", firstPos) + 1;
                                    if (firstPos > 0) {
                                        int endPos = applicationTextFile.IndexOf(";", firstPos);
                                        if (endPos > 0) {
                                            BUTTON_CANCEL_COPYING = applicationTextFile.Substring(firstPos, endPos - firstPos);
                                            BUTTON_CANCEL_COPYING = BUTTON_CANCEL_COPYING.Trim();
                                            BUTTON_CANCEL_COPYING = BUTTON_CANCEL_COPYING.Replace("\"", "");
                                        }
                                    }
                                }
                                firstPos = applicationTextFile.IndexOf("BUTTON_START_COPYING");
                                if (firstPos > 0) {
                                    firstPos = applicationTextFile.IndexOf("=", firstPos) + 1;
                                    if (firstPos > 0) {
                                        int endPos = applicationTextFile.IndexOf(";", firstPos);
                                        if (endPos > 0) {
                                            BUTTON_START_COPYING = applicationTextFile.Substring(firstPos, endPos - firstPos);
                                            BUTTON_START_COPYING = BUTTON_START_COPYING.Trim();
                                            BUTTON_START_COPYING = BUTTON_START_COPYING.Replace("\"", "");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Exception exception) {
                        // The error is only recorded in Log; every text not yet assigned stays
                        // empty.
                        Log += System.DateTime.Now.ToLongTimeString() + " " + exception.Message + "\r\n";
                    }
                }
            }
        }

        //Executed once when the application is started
        private void StartupTimer_Tick(object sender, EventArgs e) {
            // Disabled first so each arming runs one search; it is re-armed below when no device
            // is found, or by the restart button.
            StartupTimer.Enabled = false;
            // A failure to end one process is logged and skips ending the remaining ones, but the
            // drive search below still runs.
            try {
                //Kill all open DssMoverPortable instances (scanning a running device for presence of the marker file ghconf.ini most likely fails)
                Process[] runningProcesses = Process.GetProcessesByName("DssMoverPortable");
                foreach (Process runningProcess in runningProcesses) {
                    runningProcess.Kill();
                }
            }
            catch(Exception exception) {
                Log += System.DateTime.Now.ToLongTimeString() + " " + exception.Message + "\r\n";
            }

            // Reset before each search, since a successful copy launches the program from this
            // root.
            CurrentDeviceDrive = "";
            //Enumerate all drives and search for removable devices that already holds a preloaded DSS file (identified by the file ghconf.ini)
            foreach (DriveInfo drive in DriveInfo.GetDrives()) {
                // Only removable drives carrying the marker are considered; the first compatible
                // one is used and the loop stops there.
                if (drive.DriveType == DriveType.Removable && System.IO.File.Exists(drive.RootDirectory.Name + "SYSTEM\\ghconf.ini")) {
                    //Check drive version
                    try {
                        string[] driveInformation = File.ReadAllLines(drive.RootDirectory.Name + "SYSTEM\\ghconf.ini");
                        // Unless -ignoredevicetype was given, a line that starts with VERSION and
                        // ends with 0700 must be present; otherwise the drive is skipped and the
                        // search goes on.
                        if (!IgnoreDeviceType) {
                            bool deviceTypeCompatible = false;
                            foreach (string line in driveInformation) {
                                if (line.StartsWith("VERSION") && line.EndsWith("0700")) {
                                    deviceTypeCompatible = true;
                                }
                            }
                            if (!deviceTypeCompatible) {
                                continue;
                            }
                        }
                        CurrentDeviceDrive = drive.RootDirectory.Name;
                        // The drive is passed to the worker as its argument, while the root name
                        // is kept in CurrentDeviceDrive for the launch after success.
                        CopyFilesThreat.RunWorkerAsync(drive);
                        StatusText = STATUS_COPYING_FILES + drive.RootDirectory.Name;
                        Log += System.DateTime.Now.ToLongTimeString() + " " + StatusText + "\r\n";
                    }
                    catch (Exception exception) {
                        // A read failure starts no worker and sets the cancel flag, which the
                        // update timer turns into the restart button.
                        StatusText = STATUS_ERROR_COPYING;
                        Log += System.DateTime.Now.ToLongTimeString() + " " + exception.Message + "\r\n";
                        CancelCopyAction = true;
                    }
                    // Progress is reset for each attempt, including a failed one, before the loop
                    // ends on this first marked drive.
                    ButtonCancelCopyAction.Visible = true;
                    ProgressBarCopyAction.Value = 0;
                    CurrentByteCount = 0;
                    ProgressBarCopyAction.Visible = true;
                    ButtonStartCopyAction.Visible = false;
                    break;
                }
            }
            // Also reached after a read failure, since no worker was started: the missing-device
            // status then replaces the error text and the search is re-armed every five seconds.
            if (!CopyFilesThreat.IsBusy) {
                StatusText = STATUS_MISSING_DEVICE;
                Log += System.DateTime.Now.ToLongTimeString() + " " + StatusText + "\r\n";
                StartupTimer.Interval = 5000;
                StartupTimer.Enabled = true;
            }
        }


        //Copy the source files to the device. This function is invoked by calling the BackgroundWork async function
        private void CopyFilesThreat_DoWork(object sender, DoWorkEventArgs e) {
            // Runs on the worker thread; it writes Log, StatusText, CurrentByteCount and
            // CancelCopyAction, which the UI thread reads through the update timer.
            DriveInfo destinationDrive = (DriveInfo)e.Argument;
            // The user's settings file, if already there, is neither overwritten nor removed on cancel.
            bool settingsKept = System.IO.File.Exists(destinationDrive.RootDirectory.Name + "DssMoverPortable\\DssMoverPortable.ini");
            Stream stream = null;
            FileStream writer = null;
            try {
                // Only this subfolder is created; the SYSTEM folder is expected to exist already,
                // since the marker file that selected the drive lives there.
                Directory.CreateDirectory(destinationDrive.RootDirectory.Name + "DssMoverPortable");//Create DssMover subfolder since it is lost when a PC is booted and the device after that widespread is ejected and re-inserted. SYSTEM folder and files in the Root folder of the device remain, thats why this special case needs to be handled.
                // The source and destination arrays are paired by index, so both must keep the
                // same length and order.
                for (int outerLoop = 0; outerLoop < SourceFilesArray.Length; outerLoop++) {
                    // Every file is copied except DssMoverPortable.ini when it already exists on
                    // the device.
                    if (!DestinationFilesArray[outerLoop].Contains("DssMoverPortable.ini") || !System.IO.File.Exists(destinationDrive.RootDirectory.Name + DestinationFilesArray[outerLoop])) {
                        stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(SourceFilesArray[outerLoop]);
                        // A resource that is not embedded is skipped without a log entry and adds
                        // nothing to CurrentByteCount.
                        if (stream != null) {
                            Log += System.DateTime.Now.ToLongTimeString() + " Reading <" + SourceFilesArray[outerLoop] + ">\r\n";
                            byte[] fileBuffer = new byte[1024 * 100]; //Copy byte array, a higher value increases the speed when larger files are copied
                            if (System.IO.File.Exists(destinationDrive.RootDirectory.Name + DestinationFilesArray[outerLoop])) {
                                // Clears attributes such as read-only on an existing target so
                                // that FileMode.Create can truncate it.
                                System.IO.File.SetAttributes(destinationDrive.RootDirectory.Name + DestinationFilesArray[outerLoop], FileAttributes.Normal);
                            }
                            writer = new FileStream(destinationDrive.RootDirectory.Name + DestinationFilesArray[outerLoop], System.IO.FileMode.Create, FileAccess.Write);
                            int bytesRead = 0;
                            // Each chunk of up to 100 KB adds to CurrentByteCount, which the
                            // progress bar compares with TotalFileSize. The last pass reads 0
                            // bytes and writes nothing; the cancel flag is checked after every
                            // chunk, leaving a partly written file for the cleanup below.
                            do {
                                bytesRead = stream.Read(fileBuffer, 0, fileBuffer.Length);
                                Log += System.DateTime.Now.ToLongTimeString() + " Writing <" + DestinationFilesArray[outerLoop] + ">\r\n";
                                writer.Write(fileBuffer, 0, bytesRead);
                                CurrentByteCount += bytesRead;
                                if (CancelCopyAction) {
                                    Log += System.DateTime.Now.ToLongTimeString() + " external cancel \r\n";
                                    break;
                                }
                            } while (bytesRead > 0);
                            // Closed after each file; the check below then stops the whole copy on
                            // cancel.
                            stream.Close();
                            writer.Close();
                            Log += System.DateTime.Now.ToLongTimeString() + " Written <" + DestinationFilesArray[outerLoop] + ">\r\n";
                            if (CancelCopyAction) {
                                Log += System.DateTime.Now.ToLongTimeString() + " external cancel \r\n";
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception exception) {
                // Closing the open file lets the cleanup below delete it.
                if (writer != null) { writer.Close(); }
                if (stream != null) { stream.Close(); }
                StatusText = STATUS_ERROR_COPYING;
                Log += System.DateTime.Now.ToLongTimeString() + " " + exception.Message + "\r\n";
                CancelCopyAction = true;
            }
            // On cancel or error, every target file except a kept DssMoverPortable.ini is deleted,
            // but only if the device marker is still present; the non-recursive folder delete
            // fails if anything is left inside it.
            if (CancelCopyAction) {
                // If the marker is no longer found, for instance because the drive is gone, no
                // deletion is tried, yet the status below still changes.
                if (System.IO.File.Exists(destinationDrive.RootDirectory.Name + "SYSTEM\\ghconf.ini")) {
                    for (int outerLoop = 0; outerLoop < DestinationFilesArray.Length; outerLoop++) {
                        // A settings file that existed before this run is kept; one written by
                        // this run is deleted like the others.
                        if (settingsKept && DestinationFilesArray[outerLoop].Contains("DssMoverPortable.ini")) { continue; }
                        try {
                            // Deletion errors are ignored per file so the loop reaches every
                            // entry, including DssMoverStart.exe in the root and
                            // SYSTEM\DssMoverPortable.upd.
                            System.IO.File.Delete(destinationDrive.RootDirectory.Name + DestinationFilesArray[outerLoop]);
                        }
                        catch (Exception) { }
                    }
                    try {
                        System.IO.Directory.Delete(destinationDrive.RootDirectory.Name + "DssMoverPortable");
                    }
                    catch (Exception exception) {
                        Log += System.DateTime.Now.ToLongTimeString() + " " + exception.Message + "\r\n";
                    }
                }
                // Replaces the error text set in the catch above, so a failed copy also ends with
                // the cancelled status.
                StatusText = STATUS_COPYING_CANCELLED;
            }
        }


        /// <summary>
        /// Runs on the UI thread after DoWork returns. On failure nothing is done here: the update
        /// timer sees the still-set cancel flag and offers the restart button.
        /// </summary>
        private void CopyFilesThreat_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // The outcome is taken before the save dialog opens, since the update timer clears the
            // cancel flag while the dialog is shown.
            bool copySuccessful = !CancelCopyAction;
            if (WriteLogFile) {
                // With -log, the user must answer the save dialog before the application is launched.
                buttonLog_Click(null, null);
            }
            if(copySuccessful) {
                StatusText = STATUS_COPYING_SUCCESSFUL;
                Log += System.DateTime.Now.ToLongTimeString() + " " + StatusText + "\r\n";
                //Launch the application from the device
                try {
                    // DestinationFilesArray[1] is DssMoverStart.exe in the drive root, joined to
                    // the root name, such as E:\, that the startup search stored.
                    Process.Start(CurrentDeviceDrive + DestinationFilesArray[1]);
                }
                catch (Exception exception) {
                    Log += System.DateTime.Now.ToLongTimeString() + " " + exception.Message + "\r\n";
                }
                // Closing the main form ends Application.Run, so the wizard exits even when the
                // launch failed.
                Close();
            }
        }


        //Executed periodically for updating the status label and the progress bar with the current progress state
        private void UpdateTimer_Tick(object sender, EventArgs e) {
            // Runs at the UpdateTimer interval, which the designer leaves at its default.
            try {
                // Setting a value above Maximum (TotalFileSize, 7793841) throws, so a byte count
                // beyond that shows a full bar instead.
                ProgressBarCopyAction.Value = CurrentByteCount;
            }
            catch(Exception) {
                ProgressBarCopyAction.Value = ProgressBarCopyAction.Maximum;
            }
            toolStripStatusLabel.Text = StatusText;
            // The flag is cleared only after the worker has stopped, so DoWork still sees it
            // through its cleanup; clearing it readies the next attempt.
            if (CancelCopyAction) {
                ProgressBarCopyAction.Visible = false;
                ButtonCancelCopyAction.Visible = false;
                if (!CopyFilesThreat.IsBusy) {
                    ButtonStartCopyAction.Visible = true;
                    CancelCopyAction = false;
                }
            }
        }


        //User requested to interrupt the active file copy action
        private void ButtonCancelCopyAction_Click(object sender, EventArgs e) {
            // Only requests cancellation: the worker stops after its current chunk, and the
            // cleanup and final status come from DoWork.
            StatusText = STATUS_CANCELLING_COPYING;
            Log += System.DateTime.Now.ToLongTimeString() + " " + StatusText + "\r\n";
            ProgressBarCopyAction.Visible = false;
            ButtonCancelCopyAction.Visible = false;
            CancelCopyAction = true;
        }


        //User requested to start again the file copy action
        private void ButtonStartCopyAction_Click(object sender, EventArgs e) {
            // Re-arms the search with the timer's current interval: 1000 ms if a device was found
            // on the first tick, 5000 ms once a search has failed.
            StatusText = STATUS_SEARCHING_DEVICE;
            Log += System.DateTime.Now.ToLongTimeString() + " " + StatusText + "\r\n";
            StartupTimer.Enabled = true;
            ButtonStartCopyAction.Visible = false;
        }

        /// <summary>
        /// Also called directly with null arguments from RunWorkerCompleted. The dialog is modal,
        /// so the caller waits until it is answered; write errors are shown in a message box and
        /// the log stays in memory.
        /// </summary>
        private void buttonLog_Click(object sender, EventArgs e) {
            DialogResult result = saveFileDialog.ShowDialog();
            if (result == DialogResult.OK) {
                try {
                    System.IO.File.WriteAllText(saveFileDialog.FileName, Log);
                }
                catch(Exception exception) { MessageBox.Show(exception.Message); }
            }
        }
    }
}
