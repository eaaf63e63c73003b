// Stand-in for Autodesk Inventor itself: the program that loads an add-in.
// InventorHost.exe <path to the add-in dll> [documents...] (a project file, .ipj, becomes the active project)
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Inventor;

namespace InventorHost
{
    /// <summary>
    /// Loads an add-in dll, opens the requested documents with any projects first, and activates
    /// the dll's one server class, passing a first-time flag that is true while no marker file
    /// exists in application data. It then runs the main window until it closes, deactivates the
    /// add-in and disposes the open forms; exit code 2 means bad arguments, and 1 means loading,
    /// activating or deactivating failed.
    /// </summary>
    internal static class Program
    {
        private const string Usage = "Usage: InventorHost.exe <path to the add-in dll> [documents...]";

        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("No add-in given.");
                Console.Error.WriteLine(Usage);
                return 2;
            }
            string addInPath = System.IO.Path.GetFullPath(args[0]);
            if (!System.IO.File.Exists(addInPath))
            {
                Console.Error.WriteLine("The add-in does not exist: " + addInPath);
                Console.Error.WriteLine(Usage);
                return 2;
            }

            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            // What Inventor supplies: the session, its templates folder, the project asked for and the documents asked for
            // (the last one active); the project comes first, as its folders are where documents look for their parts.
            var app = new Inventor.Application();
            app.FileOptions.TemplatesPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates");
            foreach (string document in args.Skip(1).OrderBy(a => !MainWindow.IsProject(a)))
            {
                try
                {
                    MainWindow.Open(app, document);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Could not open " + document + ": " + ex.Message);
                }
            }

            ApplicationAddInServer server;
            try
            {
                server = CreateServer(addInPath);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Could not load the add-in " + addInPath + ": " + ex.Message);
                return 1;
            }

            // First time: no earlier run of this add-in left its marker in the user's application-data folder.
            string marker = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "InventorHost", server.GetType().FullName + ".activated");
            bool firstTime = !System.IO.File.Exists(marker);

            var window = new MainWindow(app);
            try
            {
                server.Activate(new ApplicationAddInSite(app), firstTime);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("The add-in failed to activate: " + ex);
                return 1;
            }
            try
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(marker));
                System.IO.File.WriteAllText(marker, DateTime.Now.ToString("o"));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Could not write " + marker + ": " + ex.Message);
            }
            Console.WriteLine("Activated " + server.GetType().FullName + " (first time: " + firstTime + "), "
                              + app.UserInterfaceManager.DockableWindows.Count + " dockable window(s), "
                              + app.Documents.Count + " document(s) open, project "
                              + app.DesignProjectManager.ActiveDesignProject.Name + ".");

            System.Windows.Forms.Application.Run(window);

            int code = 0;
            try
            {
                server.Deactivate();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("The add-in failed to deactivate: " + ex);
                code = 1;
            }
            foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
            {
                form.Dispose();
            }
            return code;
        }

        /// <summary>Loads the dll and makes its one class that implements ApplicationAddInServer.</summary>
        private static ApplicationAddInServer CreateServer(string path)
        {
            Assembly assembly = Assembly.LoadFrom(path);
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            // Inventor itself takes the server class named in the add-in's .addin manifest, rather
            // than requiring exactly one implementing class in the dll.
            Type[] servers = types.Where(t => typeof(ApplicationAddInServer).IsAssignableFrom(t)
                                             && t.IsClass && !t.IsAbstract).ToArray();
            if (servers.Length != 1)
            {
                throw new InvalidOperationException(servers.Length == 0
                    ? "no class implements Inventor.ApplicationAddInServer."
                    : "several classes implement Inventor.ApplicationAddInServer: "
                      + string.Join(", ", servers.Select(t => t.FullName)) + ".");
            }
            return (ApplicationAddInServer)Activator.CreateInstance(servers[0]);
        }
    }
}
