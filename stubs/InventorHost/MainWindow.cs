// Stand-in for Autodesk Inventor itself: its main window, reduced to what an add-in's jobs need.
// It lists the open documents (click: activate) and the active assembly's occurrences with their parts' faces
// (click: select, raising the selection events), opens documents and project files (.ipj: the active project),
// offers Inventor's theme choice (light / dark) and shows the add-in's hidden panels again.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Inventor;

namespace InventorHost
{
    /// <summary>
    /// Shows the application's open documents and, when the active document is an assembly, its
    /// occurrences with proxies of each part's first body's faces, and turns clicks into activation
    /// or selection. RefreshLists rebuilds both lists from the application and marks the active
    /// document and the current selection. It runs when the window is built, when it is activated,
    /// after each document activation event and after an open. While it fills the lists it sets
    /// _refreshing, so the SelectedIndexChanged handlers ignore selections made by the refresh. A
    /// click on an occurrence row passes every selected row's target to SelectByUser: items already
    /// in the SelectSet come first, in their earlier order, then the new ones. The event handler is
    /// removed when the form closes. Open sends .ipj files to the project manager and every other
    /// file to Documents.Open.
    /// </summary>
    internal sealed class MainWindow : Form
    {
        private readonly Inventor.Application _app;
        private readonly ListBox _documents = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly ListBox _occurrences = new ListBox
        {
            Dock = DockStyle.Fill,
            IntegralHeight = false,
            SelectionMode = SelectionMode.MultiExtended
        };
        private readonly Label _documentsLabel = new Label { Dock = DockStyle.Fill, AutoSize = true };
        private readonly Label _occurrencesLabel = new Label { Dock = DockStyle.Fill, AutoSize = true };
        private string _lastFolder;
        private bool _refreshing;

        public MainWindow(Inventor.Application app)
        {
            _app = app;
            Text = "Inventor (stand-in)";
            ClientSize = new Size(420, 520);
            StartPosition = FormStartPosition.Manual;
            Location = new System.Drawing.Point(Screen.PrimaryScreen.WorkingArea.Left + 20, Screen.PrimaryScreen.WorkingArea.Top + 20);

            var open = new Button { Text = "Open...", AutoSize = true };
            open.Click += (s, e) => OpenDocument();
            var panels = new Button { Text = "Show panels", AutoSize = true };
            panels.Click += (s, e) => ShowPanels();
            // Inventor's options: its user-interface theme, light or dark.
            var theme = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 110 };
            theme.Items.AddRange(new object[] { "Light theme", "Dark theme" });
            theme.SelectedIndex = _app.ThemeManager.ActiveTheme.Name == "DarkTheme" ? 1 : 0;
            theme.SelectedIndexChanged += (s, e) =>
                _app.ThemeManager.ActiveTheme = new InterfaceTheme(theme.SelectedIndex == 1 ? "DarkTheme" : "LightTheme");
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true };
            buttons.Controls.Add(open);
            buttons.Controls.Add(panels);
            buttons.Controls.Add(theme);

            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 5, Padding = new Padding(6) };
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 40F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 60F));
            layout.Controls.Add(buttons, 0, 0);
            layout.Controls.Add(_documentsLabel, 0, 1);
            layout.Controls.Add(_documents, 0, 2);
            layout.Controls.Add(_occurrencesLabel, 0, 3);
            layout.Controls.Add(_occurrences, 0, 4);
            Controls.Add(layout);

            _documents.SelectedIndexChanged += (s, e) => ActivateSelectedDocument();
            _occurrences.SelectedIndexChanged += (s, e) => SelectOccurrences();
            _app.ApplicationEvents.OnActivateDocument += OnActivateDocument;
            Activated += (s, e) => RefreshLists();
            FormClosed += (s, e) => _app.ApplicationEvents.OnActivateDocument -= OnActivateDocument;
            RefreshLists();
        }

        private void OnActivateDocument(_Document documentObject, EventTimingEnum beforeOrAfter,
            NameValueMap context, out HandlingCodeEnum handlingCode)
        {
            handlingCode = HandlingCodeEnum.kEventNotHandled;
            if (beforeOrAfter == EventTimingEnum.kAfter)
            {
                RefreshLists();
            }
        }

        /// <summary>Shows the open documents and the active assembly's occurrences (its selection marked).</summary>
        private void RefreshLists()
        {
            _refreshing = true;
            try
            {
                Document active = _app.ActiveDocument;
                _documentsLabel.Text = "Open documents, project " + _app.DesignProjectManager.ActiveDesignProject.Name + " (click: activate)";
                _documents.BeginUpdate();
                _documents.Items.Clear();
                foreach (Document document in _app.Documents)
                {
                    _documents.Items.Add(new Item(document, Describe(document)));
                    if (ReferenceEquals(document, active))
                    {
                        _documents.SelectedIndex = _documents.Items.Count - 1;
                    }
                }
                _documents.EndUpdate();

                _occurrences.BeginUpdate();
                _occurrences.Items.Clear();
                var assembly = active as AssemblyDocument;
                if (assembly == null)
                {
                    _occurrencesLabel.Text = "Occurrences (the active document is not an assembly)";
                }
                else
                {
                    _occurrencesLabel.Text = "Occurrences of " + FileName(assembly) + " and their faces (click: select, Ctrl+click: add)";
                    List<object> selected = assembly.SelectSet.Cast<object>().ToList();
                    foreach (ComponentOccurrence occurrence in assembly.ComponentDefinition.Occurrences)
                    {
                        Document placed = occurrence.Definition == null ? null : occurrence.Definition.Document as Document;
                        var rows = new List<Item> { new Item(occurrence,
                            occurrence.Name + "  (" + (placed == null ? "file not found" : FileName(placed)) + ")") };
                        rows.AddRange(Faces(occurrence, selected).Select(f => new Item(f, "      " + occurrence.Name + "  face " + f.TransientKey)));
                        foreach (Item row in rows)
                        {
                            _occurrences.Items.Add(row);
                            if (selected.Contains(row.Target))
                            {
                                _occurrences.SetSelected(_occurrences.Items.Count - 1, true);
                            }
                        }
                    }
                }
                _occurrences.EndUpdate();
            }
            finally
            {
                _refreshing = false;
            }
        }

        private void ActivateSelectedDocument()
        {
            var item = _documents.SelectedItem as Item;
            if (_refreshing || item == null)
            {
                return;
            }
            ((Document)item.Target).Activate();
            RefreshLists();
        }

        private void SelectOccurrences()
        {
            if (_refreshing)
            {
                return;
            }
            List<object> picked = _occurrences.SelectedItems.Cast<Item>().Select(i => i.Target).ToList();
            // As in Inventor, what was picked earlier stays first (the first face picked is the one the others line up with).
            List<object> earlier = _app.ActiveDocument.SelectSet.Cast<object>().Where(picked.Contains).ToList();
            _app.CommandManager.UserInputEvents.SelectByUser(earlier.Concat(picked.Except(earlier)).ToList());
        }

        /// <summary>A placed part's faces as the assembly sees them (proxies), the selected ones as they are selected.</summary>
        private static IEnumerable<FaceProxy> Faces(ComponentOccurrence occurrence, List<object> selected)
        {
            var part = occurrence.Definition as PartComponentDefinition;
            if (part == null || part.SurfaceBodies.Count == 0)
            {
                yield break;
            }
            foreach (Face face in part.SurfaceBodies[1].Faces)
            {
                FaceProxy picked = selected.OfType<FaceProxy>().FirstOrDefault(f =>
                    ReferenceEquals(f.ContainingOccurrence, occurrence) && f.TransientKey == face.TransientKey);
                if (picked == null)
                {
                    object proxy;
                    occurrence.CreateGeometryProxy(face, out proxy);
                    picked = (FaceProxy)proxy;
                }
                yield return picked;
            }
        }

        /// <summary>Opens a document; a project file (.ipj) becomes the active project, as Inventor does.</summary>
        internal static void Open(Inventor.Application app, string path)
        {
            if (IsProject(path))
            {
                app.DesignProjectManager.ActivateFile(path);
            }
            else
            {
                app.Documents.Open(path);
            }
        }

        internal static bool IsProject(string path)
        {
            return string.Equals(System.IO.Path.GetExtension(path), ".ipj", StringComparison.OrdinalIgnoreCase);
        }

        private void OpenDocument()
        {
            using (var dialog = new OpenFileDialog
            {
                Title = "Open",
                Filter = "Inventor documents and projects (*.ipt;*.iam;*.idw;*.ipj)|*.ipt;*.iam;*.idw;*.ipj|All files (*.*)|*.*",
                InitialDirectory = _lastFolder ?? Environment.CurrentDirectory
            })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                _lastFolder = System.IO.Path.GetDirectoryName(dialog.FileName);
                try
                {
                    Open(_app, dialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, "Open", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                RefreshLists();
            }
        }

        /// <summary>What Inventor's user-interface menu does: shows the add-in windows the user may show or hide.</summary>
        private void ShowPanels()
        {
            foreach (DockableWindow window in _app.UserInterfaceManager.DockableWindows)
            {
                if (window.ShowVisibilityCheckBox)
                {
                    window.Visible = true;
                }
            }
        }

        private static string Describe(Document document)
        {
            string kind = document.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject ? "assembly"
                : document.DocumentType == DocumentTypeEnum.kDrawingDocumentObject ? "drawing" : "part";
            return FileName(document) + "  (" + kind + ")";
        }

        private static string FileName(Document document)
        {
            return System.IO.Path.GetFileName(document.FullFileName);
        }

        private sealed class Item
        {
            public Item(object target, string text)
            {
                Target = target;
                Text = text;
            }

            public object Target { get; }
            public string Text { get; }

            public override string ToString()
            {
                return Text;
            }
        }
    }
}
