using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Wizard = DSSMoverPortableWizard.DSSMoverPortableWizard;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WizardTests {
    // Runs Program.Main as the program starts and hands the opened form to the check, then closes it.
    static void RunProgram(Action<Wizard> check) {
        Exception failure = null;
        EventHandler onIdle = null;
        onIdle = (sender, e) => {
            Application.Idle -= onIdle;
            Wizard form = (Wizard)Application.OpenForms[0];
            try { check(form); }
            catch (Exception exception) { failure = exception; }
            form.Close();
        };
        Application.Idle += onIdle;
        typeof(Wizard).Assembly.GetType("DSSMoverPortableWizard.Program")
            .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        if (failure != null) throw failure;
    }

    static object Field(Wizard form, string name) {
        return typeof(Wizard).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    // Creates the form as Program.Main does, under the given culture.
    static Wizard Create(string culture) {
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
        File.WriteAllText(Path.Combine(folder, "ApplicationText.txt"),
            "<collection language=\"EN\">\nSTATUS_SEARCHING_DEVICE = \"Loose text\";\n</collection>\n");
        try {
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
}
