using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrareTro.Shell;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrareTro.Tests
{
    /// <summary>
    /// The add-in started as the host starts it: a fresh settings folder, the Inventor stand-in, the
    /// server activated. Disposing deactivates it and closes its windows.
    /// </summary>
    internal sealed class AddInSession : IDisposable
    {
        public AddInSession(bool automation = false, Action<string> prepareSettings = null)
        {
            Folder = Path.Combine(Path.GetTempPath(), "braretro-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
            Environment.SetEnvironmentVariable(DocCapture.UiBridge.EnvironmentSwitch, automation ? "1" : null);
            if (prepareSettings != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
                prepareSettings(SettingsPath);
            }

            App = new Inventor.Application();
            Server = new StandardAddInServer();
            Server.Activate(new Inventor.ApplicationAddInSite(App), true);
            Pump();
        }

        public string Folder { get; private set; }
        public Inventor.Application App { get; private set; }
        public StandardAddInServer Server { get; private set; }

        public string SettingsPath
        {
            get { return Settings.ShellSettings.DefaultFilePath; }
        }

        /// <summary>The shell as the dockable window shows it.</summary>
        public ShellHostControl Shell
        {
            get { return Find<ShellHostControl>(); }
        }

        public T Find<T>() where T : Control
        {
            return Application.OpenForms.Cast<Form>().Select(f => FindIn<T>(f)).FirstOrDefault(c => c != null);
        }

        public static T FindIn<T>(Control root) where T : Control
        {
            if (root is T found) return found;
            return root.Controls.Cast<Control>().Select(c => FindIn<T>(c)).FirstOrDefault(c => c != null);
        }

        public static Control Named(Control root, string name)
        {
            return root.Controls.Find(name, true).FirstOrDefault();
        }

        /// <summary>Clicks the shell's sub-page button for <paramref name="subPageId"/>.</summary>
        public void OpenSubPage(string subPageId)
        {
            Button button = Shell.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>())
                .First(b => (b.Tag as string) == subPageId);
            button.PerformClick();
            Pump();
        }

        public static void Pump()
        {
            for (int i = 0; i < 5; i++) Application.DoEvents();
        }

        public void Dispose()
        {
            Server.Deactivate();
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
            Pump();
            Environment.SetEnvironmentVariable(DocCapture.UiBridge.EnvironmentSwitch, null);
        }
    }
}
