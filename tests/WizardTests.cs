/*
 * Drives the wizard form through reflection, calling its private event handlers and reading its
 * private fields instead of working through the UI. Tests build the form with Create under a
 * chosen culture, or through Program.Main with RunProgram, which runs its check on the first idle
 * of the message loop. Copy tests prepare a device root at "/" with Device and pass its drive
 * straight to the copy handler on the test thread. They then compare each destination with the
 * embedded resource that StandIn returns. The working directory, thread culture and root folders
 * are shared, so each test restores or deletes what it changes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Xunit;
using Wizard = DSSMoverPortableWizard.DSSMoverPortableWizard;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WizardTests {
    // Runs Program.Main as the program starts and hands the opened form to the check, then closes it.
    static void RunProgram(Action<Wizard> check) {
        Exception failure = null;
        EventHandler onIdle = null;
        // The handler unsubscribes itself first, so the check runs only once, on the first idle
        // after Main starts; OpenForms[0] is taken to be the wizard.
        onIdle = (sender, e) => {
            Application.Idle -= onIdle;
            Wizard form = (Wizard)Application.OpenForms[0];
            // An exception is stored rather than thrown inside the message loop, so the form still
            // closes; it is rethrown once Main has returned.
            try { check(form); }
            catch (Exception exception) { failure = exception; }
            form.Close();
        };
        Application.Idle += onIdle;
        // Main is private and static, so it is found by name and invoked with no arguments.
        typeof(Wizard).Assembly.GetType("DSSMoverPortableWizard.Program")
            .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        if (failure != null) throw failure;
    }

    /// <summary>
    /// A misspelled field name makes GetField return null, so the test fails with a
    /// NullReferenceException rather than an assertion.
    /// </summary>
    static object Field(Wizard form, string name) {
        return typeof(Wizard).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    static void SetField(Wizard form, string name, object value) {
        typeof(Wizard).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, value);
    }

    /// <summary>
    /// Exceptions thrown by the handler reach the test wrapped in a TargetInvocationException.
    /// </summary>
    static void Call(Wizard form, string handler, params object[] arguments) {
        typeof(Wizard).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, arguments);
    }

    // Creates the form as Program.Main does, under the given culture.
    static Wizard Create(string culture) {
        // The culture applies only while the constructor runs and is restored in finally. Texts
        // chosen during construction stay, and later code sees the original culture.
        CultureInfo previous = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
        try {
            Application.EnableVisualStyles();
            return new Wizard();
        }
        finally { Thread.CurrentThread.CurrentCulture = previous; }
    }

    [Fact]
    public void ProgramOpensTheWizardWithItsImageAndIcon() {
        RunProgram(form => {
            Assert.Equal("DSS Mover Portable Wizard", form.Text);
            Assert.True(form.Visible);
            Assert.NotNull(form.Icon);
            // The header image must load from the assembly at 487 by 119 pixels.
            Assert.Equal(new System.Drawing.Size(487, 119), ((PictureBox)Field(form, "pictureBox1")).Image.Size);
        });
    }

    [Fact]
    public void TextsFollowTheCultureWithEnglishAsFallback() {
        using (Wizard form = Create("de-DE")) {
            Assert.Equal("Gerät wird gesucht...", Field(form, "StatusText"));
            Assert.Equal("Kopiervorgang abbrechen", ((Button)Field(form, "ButtonCancelCopyAction")).Text);
            Assert.Equal("Kopiervorgang neu starten", ((Button)Field(form, "ButtonStartCopyAction")).Text);
        }
        // The French culture gets the English strings, which is the fallback the test name refers
        // to.
        using (Wizard form = Create("fr-FR")) {
            Assert.Equal("Searching for the device...", Field(form, "StatusText"));
            Assert.Equal("Restart copying", ((Button)Field(form, "ButtonStartCopyAction")).Text);
        }
    }

    [Fact]
    public void LooseTextFileInTheWorkingDirectoryWins() {
        string previous = Environment.CurrentDirectory;
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        // One key in the collection format overrides the searching status text; writing it in a
        // random temp folder leaves the real working directory untouched.
        File.WriteAllText(Path.Combine(folder, "ApplicationText.txt"),
            "<collection language=\"EN\">\nSTATUS_SEARCHING_DEVICE = \"Loose text\";\n</collection>\n");
        try {
            // The directory must change before Create, because the texts are read during
            // construction; under de-DE the loose file's text still wins.
            Environment.CurrentDirectory = folder;
            using (Wizard form = Create("de-DE")) {
                Assert.Equal("Loose text", Field(form, "StatusText"));
            }
        }
        finally {
            Environment.CurrentDirectory = previous;
            Directory.Delete(folder, true);
        }
    }

    // "/" as the device root, marked by a SYSTEM/ghconf.ini that the test writes; removes all the copy makes.
    sealed class Device : IDisposable {
        /// <summary>
        /// Lists every file the copy must place, relative to the device root; the entry ending in
        /// DssMoverPortable.ini holds user settings that the copy keeps.
        /// </summary>
        public static readonly string[] Destinations = { "SYSTEM/DssMoverPortable.upd", "DssMoverStart.exe",
            "DssMoverPortable/DssHeaderCtrl.dll", "DssMoverPortable/DssMover_DE.chm", "DssMoverPortable/DssMover_DE.dll",
            "DssMoverPortable/DssMover_EN.chm", "DssMoverPortable/DssMover_EN.dll", "DssMoverPortable/DssMover_FR.chm",
            "DssMoverPortable/DssMover_FR.dll", "DssMoverPortable/DssMoverPortable.exe", "DssMoverPortable/DssMoverPortable.ini",
            "DssMoverPortable/IMapi.dll", "DssMoverPortable/ISmtp.dll", "DssMoverPortable/osmax.ocx",
            "DssMoverPortable/secman.dll", "DssMoverPortable/Select.ini", "DssMoverPortable/Users.ini" };

        public Device() {
            // Refuses to start if anything already exists at these paths, since Dispose deletes
            // them recursively.
            Assert.False(Directory.Exists("/SYSTEM") || Directory.Exists("/DssMoverPortable") || File.Exists("/DssMoverStart.exe"));
            Directory.CreateDirectory("/SYSTEM");
            File.WriteAllText("/SYSTEM/ghconf.ini", "VERSION=0700\n");
        }

        /// <summary>
        /// Each call makes fresh event args whose Argument is the root drive, the form in which the
        /// copy handler receives its device.
        /// </summary>
        public DoWorkEventArgs Work() { return new DoWorkEventArgs(new DriveInfo("/")); }

        public void Dispose() {
            foreach (string folder in new[] { "/SYSTEM", "/DssMoverPortable" }) {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
            // File.Delete does not throw on a missing file, so cleanup also works after a
            // cancelled copy.
            File.Delete("/DssMoverStart.exe");
        }
    }

    static string StandIn(string destination) {
        // Resources are keyed by file name only, so DssMoverPortable/Select.ini maps to
        // DSSMoverPortableWizard.DSSMoverPortableApp.Select.ini.
        string name = "DSSMoverPortableWizard.DSSMoverPortableApp." + Path.GetFileName(destination);
        using (StreamReader reader = new StreamReader(typeof(Wizard).Assembly.GetManifestResourceStream(name))) {
            return reader.ReadToEnd();
        }
    }

    [Fact]
    public void SearchKillsTheRunningAppAndRepeatsWithoutADevice() {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        // A copy of /bin/sleep named DssMoverPortable gives the search a running process with that
        // name to kill; the 60-second argument keeps it alive past the test.
        string binary = Path.Combine(folder, "DssMoverPortable");
        File.Copy("/bin/sleep", binary);
        Process running = Process.Start(new ProcessStartInfo(binary, "60") { UseShellExecute = false });
        try {
            using (Wizard form = Create("en-US")) {
                Call(form, "StartupTimer_Tick", null, EventArgs.Empty);
                // Waits up to five seconds; false means the search left the process running.
                Assert.True(running.WaitForExit(5000));
                Assert.Equal("No device found. Please connect the device.", Field(form, "StatusText"));
                // With no device found, the search keeps its timer enabled and retries every five
                // seconds.
                Timer timer = (Timer)Field(form, "StartupTimer");
                Assert.Equal(5000, timer.Interval);
                Assert.True(timer.Enabled);
            }
        }
        finally {
            // Kills the process if the search did not, so it never outlives the test.
            if (!running.HasExited) running.Kill();
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void CopyWritesAllFilesAndKeepsTheUsersIni() {
        using (Device device = new Device())
        using (Wizard form = Create("en-US")) {
            // A settings file already on the device must survive the copy; the loop checks this by
            // expecting its old content.
            Directory.CreateDirectory("/DssMoverPortable");
            File.WriteAllText("/DssMoverPortable/DssMoverPortable.ini", "user settings");
            // DoWork runs synchronously on the test thread, so the copy is finished before the
            // checks.
            Call(form, "CopyFilesThreat_DoWork", null, device.Work());
            foreach (string destination in Device.Destinations) {
                string expected = destination.EndsWith("DssMoverPortable.ini") ? "user settings" : StandIn(destination);
                Assert.Equal(expected, File.ReadAllText("/" + destination));
            }
            Assert.False((bool)Field(form, "CancelCopyAction"));
        }
    }

    [Fact]
    public void CancelRemovesTheCopyAndRestartSearchesAgain() {
        using (Device device = new Device())
        using (Wizard form = Create("en-US")) {
            // Showing the form matters because a child control reports Visible as false while its
            // parent is hidden.
            form.Show();
            // Cancelling before DoWork makes the worker remove its copy at once, leaving no
            // destination file and no app folder.
            Call(form, "ButtonCancelCopyAction_Click", null, EventArgs.Empty);
            Call(form, "CopyFilesThreat_DoWork", null, device.Work());
            foreach (string destination in Device.Destinations) Assert.False(File.Exists("/" + destination));
            Assert.False(Directory.Exists("/DssMoverPortable"));
            Assert.Equal("The copy was cancelled.", Field(form, "StatusText"));

            // The update tick reacts to the cancellation by showing the restart button and
            // clearing the cancel flag.
            Call(form, "UpdateTimer_Tick", null, EventArgs.Empty);
            Button restart = (Button)Field(form, "ButtonStartCopyAction");
            Assert.True(restart.Visible);
            Assert.False((bool)Field(form, "CancelCopyAction"));

            Timer search = (Timer)Field(form, "StartupTimer");
            // The timer is disabled first, so the assertion after the click proves that the click
            // turned it back on.
            search.Enabled = false;
            Call(form, "ButtonStartCopyAction_Click", null, EventArgs.Empty);
            Assert.Equal("Searching for the device...", Field(form, "StatusText"));
            Assert.True(search.Enabled);
            Assert.False(restart.Visible);

            // A cancelled reinstall removes its copy but keeps the user's settings file.
            Directory.CreateDirectory("/DssMoverPortable");
            File.WriteAllText("/DssMoverPortable/DssMoverPortable.ini", "user settings");
            Call(form, "ButtonCancelCopyAction_Click", null, EventArgs.Empty);
            Call(form, "CopyFilesThreat_DoWork", null, device.Work());
            Assert.Equal("user settings", File.ReadAllText("/DssMoverPortable/DssMoverPortable.ini"));
            Assert.False(File.Exists("/DssMoverPortable/DssMoverPortable.exe"));
        }
    }

    [Fact]
    public void CompletionLaunchesTheInstalledAppAndCloses() {
        using (Device device = new Device()) {
            // There is no using block here, because the completed handler disposes the form, which
            // the last assertion checks.
            Wizard form = Create("en-US");
            Call(form, "CopyFilesThreat_DoWork", null, device.Work());
            // The root is set as the current drive so the completed handler works on the device
            // prepared above.
            SetField(form, "CurrentDeviceDrive", "/");
            // A null error with cancelled set to false reports a successful worker run.
            Call(form, "CopyFilesThreat_RunWorkerCompleted", null, new RunWorkerCompletedEventArgs(null, null, false));
            Assert.Equal("The files were copied.", Field(form, "StatusText"));
            // The stand-in launcher is not runnable, so the attempt to start it is logged after the success.
            Assert.Matches("The files were copied\\.\r\n.+\r\n$", (string)Field(form, "Log"));
            Assert.True(form.IsDisposed);
        }
    }

    [Fact]
    public void LogSwitchSavesTheLogAndACancelledCopyStaysCancelled() {
        string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".txt");
        try {
            using (Wizard form = Create("en-US")) {
                // Setting both flags checks that saving the log does not turn a cancelled copy
                // into a completed one.
                SetField(form, "WriteLogFile", true);
                SetField(form, "CancelCopyAction", true);
                ((Timer)Field(form, "StartupTimer")).Enabled = false;
                ((SaveFileDialog)Field(form, "saveFileDialog")).FileName = file;
                // Answers the save dialog once it is open, as the user would.
                Timer answer = new Timer { Interval = 200 };
                // Polls every 200 ms for an open form with an accept button, clicks it once and
                // stops, so the completed handler does not wait forever.
                answer.Tick += (sender, e) => {
                    foreach (Form open in Application.OpenForms) {
                        if (open.AcceptButton != null) { answer.Stop(); open.AcceptButton.PerformClick(); return; }
                    }
                };
                answer.Start();
                // The handler stays inside the save dialog until the answer timer clicks, which
                // the dialog's own message loop allows to tick.
                Call(form, "CopyFilesThreat_RunWorkerCompleted", null, new RunWorkerCompletedEventArgs(null, null, false));
                // The saved file must match the in-memory Log text exactly.
                Assert.Equal(Field(form, "Log"), File.ReadAllText(file));
                // A cancelled completion leaves the form open, unlike the successful case, which
                // disposes it.
                Assert.False(form.IsDisposed);
            }
        }
        finally { File.Delete(file); }
    }
}
