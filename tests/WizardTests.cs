using System;
using System.Reflection;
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

    [Fact]
    public void ProgramOpensTheWizardWithItsImageAndIcon() {
        RunProgram(form => {
            Assert.Equal("DSS Mover Portable Wizard", form.Text);
            Assert.True(form.Visible);
            Assert.NotNull(form.Icon);
            Assert.Equal(new System.Drawing.Size(487, 119), ((PictureBox)Field(form, "pictureBox1")).Image.Size);
        });
    }
}
