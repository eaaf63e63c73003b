/*
 * A Windows Forms panel that lists the components currently selected in Inventor and exports them
 * to a chosen folder, in one format or in all formats. The constructor that takes the application
 * creates the backend and the operations object, subscribes to Inventor's selection and
 * document-activation events, and unsubscribes when the control is disposed. Those events,
 * visibility changes and reparenting all lead to RefreshSelection, which rebuilds _items and the
 * list from the active document. The export buttons take a snapshot of _items, resolve the output
 * folder, call a SingleExportOperations method for each item and report the counts through Ok or
 * Warn.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BrareTro.Backend;
using BrareTro.Settings;
using BrareTro.Ui;
using InvApp = Inventor.Application;

namespace BrareTro.Panels.SingleExport
{
   // Single Export panel: user selects components in the assembly tree,
   // then clicks PDF / DXF / STP / STL / 3D PDF to export.
   public sealed partial class SingleExportPanelUc : UserControl
   {
      /// <summary>
      /// Read only when LaserExportOptions is built for DXF exports.
      /// </summary>
      private readonly ShellSettings          _settings;
      private readonly InvApp                 _application;
      /// <summary>
      /// Null when only the parameterless constructor has run, and RefreshSelection then returns
      /// without doing anything.
      /// </summary>
      private readonly InventorBackend        _backend;
      private readonly SingleExportOperations _operations;
      /// <summary>
      /// Guards the subscribe and unsubscribe calls so that repeating either one does nothing.
      /// </summary>
      private bool                            _eventsHooked;

      private System.ComponentModel.IContainer components;
      private System.Windows.Forms.Panel panelHeader;
      private System.Windows.Forms.Label labelTitle;
      private System.Windows.Forms.TableLayoutPanel tableSearch;
      private System.Windows.Forms.Label labelSearch;
      private BrareTro.Ui.ThemedListView listComponents;
      private System.Windows.Forms.ColumnHeader colName;
      private System.Windows.Forms.TableLayoutPanel tableBottom;
      private System.Windows.Forms.TableLayoutPanel tableOutput;
      private System.Windows.Forms.Label labelOutput;
      private BrareTro.Ui.ThemedTextBox textOutputFolder;
      private BrareTro.Ui.ThemedButton buttonBrowse;
      private BrareTro.Ui.ThemedButton buttonOpenFolder;
      private System.Windows.Forms.TableLayoutPanel tableActions;
      private BrareTro.Ui.ThemedButton buttonPdf;
      private BrareTro.Ui.ThemedButton buttonDxf;
      private BrareTro.Ui.ThemedButton buttonStp;
      private BrareTro.Ui.ThemedButton buttonStl;
      private BrareTro.Ui.ThemedButton button3dPdf;
      private BrareTro.Ui.ThemedButton buttonExportAll;
      private System.Windows.Forms.Label labelStatus;

      /// <summary>
      /// The current export set, rebuilt by RefreshSelection; each list row holds the same object
      /// in its Tag.
      /// </summary>
      private readonly List<SingleExportItem> _items = new List<SingleExportItem>();

      /// <summary>
      /// Builds only the controls; without an application the panel stays inert because _operations
      /// is null.
      /// </summary>
      public SingleExportPanelUc()
      {
         InitializeComponent();
         // Keeps the single headerless column as wide as the list's client area, but never
         // narrower than 60 scaled pixels.
         listComponents.Resize += (s, e) => colName.Width = Math.Max(UiScale.Scale(60), listComponents.ClientSize.Width);
      }

      /// <summary>
      /// Chains to this() so the buttons exist before WireDescriptions assigns their descriptions.
      /// </summary>
      public SingleExportPanelUc(InvApp application, ShellSettings settings)
         : this()
      {
         _application = application;
         _settings    = settings;
         _backend     = new InventorBackend(application);
         _operations  = new SingleExportOperations(application);
         WireDescriptions();
         HookInventorEvents();
         // Selection events that arrive while the panel is hidden are ignored, so the list is
         // brought up to date again when the panel becomes visible.
         VisibleChanged += (s, e) =>
         {
            if (IsShowing)
               RefreshSelection();
         };
         // Removes the Inventor handlers so they no longer call into a disposed control.
         Disposed += (s, e) => UnhookInventorEvents();
      }

      /// <summary>
      /// Refreshes when the panel is placed into a host; the _operations check skips an instance
      /// built by the parameterless constructor.
      /// </summary>
      protected override void OnParentChanged(EventArgs e)
      {
         base.OnParentChanged(e);
         if (this.Parent != null && _operations != null)
         {
            RefreshSelection();
         }
      }

      private bool IsShowing
         => this.Parent != null && this.Visible;

      private void WireDescriptions()
      {
         buttonPdf.Description       = UiLanguage.T("Exports PDF for selected item(s). If an IDW/DWG drawing exists, it exports the drawing to PDF; otherwise exports from the 3D model.");
         buttonDxf.Description       = UiLanguage.T("Exports DXF for selected item(s). If a laser drawing or sheet metal flat pattern exists, exports 1:1 flat pattern / laser DXF; otherwise exports drawing DXF.");
         buttonStp.Description       = UiLanguage.T("Exports STEP (.stp) from 3D model data for selected item(s).");
         buttonStl.Description     = UiLanguage.T("Exports STL (.stl) from 3D model data for selected item(s).");
         button3dPdf.Description    = UiLanguage.T("Exports 3D PDF from 3D model data for selected item(s).");
         buttonExportAll.Description = UiLanguage.T("Exports all applicable formats (PDF, DXF, STP, STL, 3D PDF) for selected item(s).");
         buttonOpenFolder.Description = UiLanguage.T("Opens the output folder in Windows Explorer.");
      }

      /// <summary>
      /// The event arguments are ignored, and the list is recomputed from the whole current
      /// selection.
      /// </summary>
      private void OnSelect(Inventor.ObjectsEnumerator justSelectedEntities, ref Inventor.ObjectCollection moreSelectedEntities, Inventor.SelectionDeviceEnum selectionDevice, Inventor.Point modelPosition, Inventor.Point2d viewPosition, Inventor.View view)
      {
         if (IsShowing)
            RefreshSelection();
      }

      private void OnUnSelect(Inventor.ObjectsEnumerator unSelectedEntities, Inventor.SelectionDeviceEnum selectionDevice, Inventor.Point modelPosition, Inventor.Point2d viewPosition, Inventor.View view)
      {
         if (IsShowing)
            RefreshSelection();
      }

      /// <summary>
      /// Only the kAfter notification refreshes, so Active() reads the newly activated document;
      /// kEventNotHandled leaves Inventor's own handling unchanged.
      /// </summary>
      private void OnActivateDocument(Inventor._Document documentObject, Inventor.EventTimingEnum beforeOrAfter, Inventor.NameValueMap context, out Inventor.HandlingCodeEnum handlingCode)
      {
         if (beforeOrAfter == Inventor.EventTimingEnum.kAfter && IsShowing)
         {
            RefreshSelection();
         }

         handlingCode = Inventor.HandlingCodeEnum.kEventNotHandled;
      }

      /// <summary>
      /// Passes true here, and false in UnhookInventorEvents, with the same three handlers.
      /// </summary>
      private void HookInventorEvents()
      {
         if (_eventsHooked || _application == null)
            return;

         Cad.InventorEvents.Follow(_application, true, OnSelect, OnUnSelect, OnActivateDocument);
         _eventsHooked = true;
      }

      private void UnhookInventorEvents()
      {
         if (!_eventsHooked || _application == null)
            return;

         Cad.InventorEvents.Follow(_application, false, OnSelect, OnUnSelect, OnActivateDocument);
         _eventsHooked = false;
      }

      /// <summary>
      /// The list is cleared first, so a failed document or selection lookup leaves an empty list
      /// and a warning instead of stale items.
      /// </summary>
      public void RefreshSelection()
      {
         if (_operations == null || _backend == null)
            return;

         _items.Clear();
         listComponents.Items.Clear();

         var docResult = _backend.Documents.Active();
         if (docResult.Failed)
         {
            Warn(docResult.Message);
            return;
         }

         var doc = docResult.Value;
         // Fills the folder box only when it is blank, so a folder the user typed or browsed to
         // survives later refreshes.
         if (string.IsNullOrWhiteSpace(textOutputFolder.Text))
         {
            var defaultFolder = _operations.ResolveOutputFolder(doc);
            if (!string.IsNullOrEmpty(defaultFolder))
               textOutputFolder.Text = defaultFolder;
         }

         var selResult = _operations.FromSelection(doc);
         if (selResult.Failed)
         {
            Warn(selResult.Message);
            return;
         }

         _items.AddRange(selResult.Value);

         // BeginUpdate defers repainting while rows are added, and the finally block ensures
         // EndUpdate runs even if adding a row throws.
         listComponents.BeginUpdate();
         try
         {
            foreach (var item in _items)
            {
               var listViewItem = new ListViewItem(item.Name) { Tag = item };
               listComponents.Items.Add(listViewItem);
            }
         }
         finally
         {
            listComponents.EndUpdate();
         }

         // Both branches set Theme.Sub, so any earlier export result and its colour are replaced
         // on the next refresh.
         if (_items.Count == 0)
         {
            labelStatus.ForeColor = Theme.Sub;
            labelStatus.Text      = UiLanguage.T("Select the components to export in the assembly.");
         }
         else
         {
            labelStatus.ForeColor = Theme.Sub;
            labelStatus.Text      = UiLanguage.F("{0} component(s) selected.", _items.Count);
         }
      }

      /// <summary>
      /// Returns a copy of every item in _items, not only the rows highlighted in the list, so the
      /// export loop works on a snapshot even if _items is rebuilt in the meantime.
      /// </summary>
      private List<SingleExportItem> GetSelectedItems()
         => new List<SingleExportItem>(_items);

      /// <summary>
      /// The text is trimmed; if it is empty, the folder is resolved from the active document and
      /// written back to the box. The result can still be empty when no document is active, and
      /// callers check for that.
      /// </summary>
      private string GetOutputFolder()
      {
         var folder = (textOutputFolder.Text ?? string.Empty).Trim();
         if (string.IsNullOrEmpty(folder))
         {
            var doc = _backend?.Documents?.Active();
            if (doc != null && !doc.Failed)
            {
               folder = _operations.ResolveOutputFolder(doc.Value);
               textOutputFolder.Text = folder;
            }
         }

         return folder;
      }

      private void buttonBrowse_Click(object sender, EventArgs e)
      {
         using (var dialog = new FolderBrowserDialog())
         {
            dialog.Description = UiLanguage.T("Select output folder for exported files");
            // The dialog starts in the current folder only if that folder already exists.
            if (!string.IsNullOrEmpty(textOutputFolder.Text) && Directory.Exists(textOutputFolder.Text))
               dialog.SelectedPath = textOutputFolder.Text;

            if (dialog.ShowDialog(this) == DialogResult.OK)
               textOutputFolder.Text = dialog.SelectedPath;
         }
      }

      private void buttonOpenFolder_Click(object sender, EventArgs e)
      {
         var folder = GetOutputFolder();
         // The folder is not created here; it is opened only if it already exists.
         if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
         {
            Warn(UiLanguage.T("Output folder does not exist yet."));
            return;
         }

         try
         {
            // The path is quoted so that a folder with spaces reaches Explorer as a single
            // argument.
            Process.Start("explorer.exe", "\"" + folder + "\"");
         }
         catch (Exception ex)
         {
            Warn(ex.Message);
         }
      }

      private void buttonPdf_Click(object sender, EventArgs e)
      {
         RunExport("PDF", (op, item, outDir) => op.ExportPdf(item, outDir));
      }

      private void buttonDxf_Click(object sender, EventArgs e)
      {
         // The options are built from _settings on each click, so a changed setting applies to the
         // next export.
         RunExport("DXF", (op, item, outDir) => op.ExportDxf(item, outDir, LaserExportOptions.From(_settings)));
      }

      private void buttonStp_Click(object sender, EventArgs e)
      {
         RunExport("STP", (op, item, outDir) => op.ExportStp(item, outDir));
      }

      private void buttonStl_Click(object sender, EventArgs e)
      {
         RunExport("STL", (op, item, outDir) => op.ExportStl(item, outDir));
      }

      private void button3dPdf_Click(object sender, EventArgs e)
      {
         RunExport("3D PDF", (op, item, outDir) => op.Export3dPdf(item, outDir));
      }

      /// <summary>
      /// Counts individual file attempts rather than items: an item with a drawing and a model path
      /// makes 5 attempts, while one with only a model path makes 4 (PDF, STP, STL, 3D PDF), so 2
      /// such items give ok + fail = 9.
      /// </summary>
      private void buttonExportAll_Click(object sender, EventArgs e)
      {
         var items = GetSelectedItems();
         if (items.Count == 0)
         {
            Warn(UiLanguage.T("Select the components to export in the assembly."));
            return;
         }

         var outDir = GetOutputFolder();
         if (string.IsNullOrEmpty(outDir))
         {
            Warn(UiLanguage.T("Please specify an output folder."));
            return;
         }

         // The previous cursor is restored in the finally block, even if an export throws.
         var oldCursor = Cursor;
         Cursor = Cursors.WaitCursor;
         try
         {
            int ok   = 0;
            int fail = 0;

            foreach (var item in items)
            {
               // PDF
               var pdf = _operations.ExportPdf(item, outDir);
               if (pdf.Failed) fail++; else ok++;

               // DXF / laser / flat pattern
               if (!string.IsNullOrEmpty(item.LaserDrawingPath) || item.IsSheetMetal || !string.IsNullOrEmpty(item.DrawingPath))
               {
                  var dxf = _operations.ExportDxf(item, outDir, LaserExportOptions.From(_settings));
                  if (dxf.Failed) fail++; else ok++;
               }

               // STP
               if (!string.IsNullOrEmpty(item.ModelPath))
               {
                  var stp = _operations.ExportStp(item, outDir);
                  if (stp.Failed) fail++; else ok++;
               }

               // STL
               if (!string.IsNullOrEmpty(item.ModelPath))
               {
                  var stl = _operations.ExportStl(item, outDir);
                  if (stl.Failed) fail++; else ok++;
               }

               // 3D PDF
               if (!string.IsNullOrEmpty(item.ModelPath))
               {
                  var pdf3d = _operations.Export3dPdf(item, outDir);
                  if (pdf3d.Failed) fail++; else ok++;
               }
            }

            Ok(UiLanguage.F("Export All complete: {0} file(s) exported, {1} failed.", ok, fail));
         }
         finally
         {
            Cursor = oldCursor;
         }
      }

      /// <summary>
      /// Validates the selection and the folder in the same way as Export All, then calls
      /// exportFunc once per item, counting successes and keeping only the last failure message.
      /// </summary>
      private void RunExport(string format, Func<SingleExportOperations, SingleExportItem, string, OperationResult<string>> exportFunc)
      {
         var items = GetSelectedItems();
         if (items.Count == 0)
         {
            Warn(UiLanguage.T("Select the components to export in the assembly."));
            return;
         }

         var outDir = GetOutputFolder();
         if (string.IsNullOrEmpty(outDir))
         {
            Warn(UiLanguage.T("Please specify an output folder."));
            return;
         }

         var oldCursor = Cursor;
         Cursor = Cursors.WaitCursor;
         try
         {
            int         ok  = 0;
            string      err = null;

            foreach (var item in items)
            {
               var result = exportFunc(_operations, item, outDir);
               if (result.Failed)
                  err = result.Message;
               else
                  ok++;
            }

            // For example, with 3 items and 2 successes the status reads "PDF exported 2 / 3
            // file(s)" with the last error; with 0 successes it shows err, or "Unknown error" when
            // no message was given.
            if (ok == items.Count)
               Ok(UiLanguage.F("{0} export complete: {1} file(s) written.", format, ok));
            else if (ok > 0)
               Warn(UiLanguage.F("{0} exported {1} / {2} file(s). Last error: {3}", format, ok, items.Count, err));
            else
               Warn(UiLanguage.F("{0} export failed: {1}", format, err ?? UiLanguage.T("Unknown error")));
         }
         finally
         {
            Cursor = oldCursor;
         }
      }

      /// <summary>
      /// The message and its colour stay until the next Ok, Warn or RefreshSelection.
      /// </summary>
      private void Ok(string message)
      {
         labelStatus.ForeColor = Theme.Ok;
         labelStatus.Text      = message;
      }

      private void Warn(string message)
      {
         labelStatus.ForeColor = Theme.Bad;
         labelStatus.Text      = message;
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         // base.Dispose raises the Disposed event, which runs the handler that unhooks the
         // Inventor events.
         base.Dispose(disposing);
      }

      /// <summary>
      /// Controls are docked in reverse order of how they were added: tableBottom takes the bottom
      /// first, then panelHeader and tableSearch stack at the top, and listComponents fills the
      /// remaining space.
      /// </summary>
      private void InitializeComponent()
      {
         this.panelHeader = new System.Windows.Forms.Panel();
         this.labelTitle = new System.Windows.Forms.Label();
         this.tableSearch = new System.Windows.Forms.TableLayoutPanel();
         this.labelSearch = new System.Windows.Forms.Label();
         this.listComponents = new BrareTro.Ui.ThemedListView();
         this.colName = new System.Windows.Forms.ColumnHeader();
         this.tableBottom = new System.Windows.Forms.TableLayoutPanel();
         this.tableOutput = new System.Windows.Forms.TableLayoutPanel();
         this.labelOutput = new System.Windows.Forms.Label();
         this.textOutputFolder = new BrareTro.Ui.ThemedTextBox();
         this.buttonBrowse = new BrareTro.Ui.ThemedButton();
         this.buttonOpenFolder = new BrareTro.Ui.ThemedButton();
         this.tableActions = new System.Windows.Forms.TableLayoutPanel();
         this.buttonPdf = new BrareTro.Ui.ThemedButton();
         this.buttonDxf = new BrareTro.Ui.ThemedButton();
         this.buttonStp = new BrareTro.Ui.ThemedButton();
         this.buttonStl = new BrareTro.Ui.ThemedButton();
         this.button3dPdf = new BrareTro.Ui.ThemedButton();
         this.buttonExportAll = new BrareTro.Ui.ThemedButton();
         this.labelStatus = new System.Windows.Forms.Label();
         this.panelHeader.SuspendLayout();
         this.tableSearch.SuspendLayout();
         this.tableBottom.SuspendLayout();
         this.tableOutput.SuspendLayout();
         this.tableActions.SuspendLayout();
         this.SuspendLayout();

         this.panelHeader.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
         this.panelHeader.Controls.Add(this.labelTitle);
         this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
         this.panelHeader.Location = new System.Drawing.Point(0, 0);
         this.panelHeader.Margin = new System.Windows.Forms.Padding(0);
         this.panelHeader.Name = "panelHeader";
         this.panelHeader.Size = new System.Drawing.Size(420, 36);
         this.panelHeader.TabIndex = 0;

         this.labelTitle.Dock = System.Windows.Forms.DockStyle.Fill;
         this.labelTitle.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Bold);
         this.labelTitle.ForeColor = System.Drawing.Color.FromArgb(30, 30, 30);
         this.labelTitle.Location = new System.Drawing.Point(0, 0);
         this.labelTitle.Name = "labelTitle";
         this.labelTitle.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
         this.labelTitle.Size = new System.Drawing.Size(420, 36);
         this.labelTitle.TabIndex = 0;
         this.labelTitle.Text = "Single Export";
         this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

         this.tableSearch.AutoSize = true;
         this.tableSearch.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.tableSearch.ColumnCount = 1;
         this.tableSearch.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
         this.tableSearch.Controls.Add(this.labelSearch, 0, 0);
         this.tableSearch.Dock = System.Windows.Forms.DockStyle.Top;
         this.tableSearch.Location = new System.Drawing.Point(0, 36);
         this.tableSearch.Margin = new System.Windows.Forms.Padding(0);
         this.tableSearch.Name = "tableSearch";
         this.tableSearch.Padding = new System.Windows.Forms.Padding(6, 4, 6, 4);
         this.tableSearch.RowCount = 1;
         this.tableSearch.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
         this.tableSearch.Size = new System.Drawing.Size(420, 34);
         this.tableSearch.TabIndex = 1;

         this.labelSearch.Anchor = System.Windows.Forms.AnchorStyles.Left;
         this.labelSearch.AutoSize = true;
         this.labelSearch.ForeColor = System.Drawing.SystemColors.GrayText;
         this.labelSearch.Location = new System.Drawing.Point(6, 9);
         this.labelSearch.Margin = new System.Windows.Forms.Padding(0, 2, 0, 2);
         this.labelSearch.Name = "labelSearch";
         this.labelSearch.Size = new System.Drawing.Size(300, 15);
         this.labelSearch.TabIndex = 0;
         this.labelSearch.Text = "Selected in Inventor — the buttons export these:";

         this.listComponents.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
         this.listComponents.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.colName });
         this.listComponents.Dock = System.Windows.Forms.DockStyle.Fill;
         this.listComponents.FullRowSelect = true;
         this.listComponents.GridLines = false;
         this.listComponents.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
         this.listComponents.HideSelection = false;
         this.listComponents.Location = new System.Drawing.Point(0, 70);
         this.listComponents.Margin = new System.Windows.Forms.Padding(0);
         this.listComponents.Name = "listComponents";
         this.listComponents.Size = new System.Drawing.Size(420, 240);
         this.listComponents.TabIndex = 2;
         this.listComponents.UseCompatibleStateImageBehavior = false;
         this.listComponents.View = System.Windows.Forms.View.Details;

         this.colName.Text = "Component";
         this.colName.Width = 300;

         this.tableBottom.AutoSize = true;
         this.tableBottom.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.tableBottom.ColumnCount = 1;
         this.tableBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
         this.tableBottom.Controls.Add(this.tableOutput, 0, 0);
         this.tableBottom.Controls.Add(this.tableActions, 0, 1);
         this.tableBottom.Controls.Add(this.labelStatus, 0, 2);
         this.tableBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
         this.tableBottom.Location = new System.Drawing.Point(0, 310);
         this.tableBottom.Margin = new System.Windows.Forms.Padding(0);
         this.tableBottom.Name = "tableBottom";
         this.tableBottom.RowCount = 3;
         this.tableBottom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
         this.tableBottom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
         this.tableBottom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
         this.tableBottom.Size = new System.Drawing.Size(420, 170);
         this.tableBottom.TabIndex = 3;

         this.tableOutput.AutoSize = true;
         this.tableOutput.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.tableOutput.ColumnCount = 3;
         this.tableOutput.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
         this.tableOutput.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
         this.tableOutput.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
         this.tableOutput.Controls.Add(this.labelOutput, 0, 0);
         this.tableOutput.Controls.Add(this.textOutputFolder, 0, 1);
         this.tableOutput.Controls.Add(this.buttonBrowse, 1, 1);
         this.tableOutput.Controls.Add(this.buttonOpenFolder, 2, 1);
         this.tableOutput.Dock = System.Windows.Forms.DockStyle.Top;
         this.tableOutput.Location = new System.Drawing.Point(0, 0);
         this.tableOutput.Margin = new System.Windows.Forms.Padding(0);
         this.tableOutput.Name = "tableOutput";
         this.tableOutput.Padding = new System.Windows.Forms.Padding(6, 4, 6, 2);
         this.tableOutput.RowCount = 2;
         this.tableOutput.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
         this.tableOutput.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
         this.tableOutput.Size = new System.Drawing.Size(420, 52);
         this.tableOutput.TabIndex = 0;

         this.labelOutput.AutoSize = true;
         this.tableOutput.SetColumnSpan(this.labelOutput, 3);
         this.labelOutput.Location = new System.Drawing.Point(6, 4);
         this.labelOutput.Margin = new System.Windows.Forms.Padding(0, 0, 0, 2);
         this.labelOutput.Name = "labelOutput";
         this.labelOutput.Size = new System.Drawing.Size(84, 15);
         this.labelOutput.TabIndex = 0;
         this.labelOutput.Text = "Output Folder:";

         this.textOutputFolder.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
         this.textOutputFolder.Location = new System.Drawing.Point(6, 23);
         this.textOutputFolder.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
         this.textOutputFolder.MinimumSize = new System.Drawing.Size(80, 0);
         this.textOutputFolder.Name = "textOutputFolder";
         this.textOutputFolder.Size = new System.Drawing.Size(280, 23);
         this.textOutputFolder.TabIndex = 1;

         this.buttonBrowse.Anchor = System.Windows.Forms.AnchorStyles.Right;
         this.buttonBrowse.AutoSize = true;
         this.buttonBrowse.Height = 26;
         this.buttonBrowse.Location = new System.Drawing.Point(290, 21);
         this.buttonBrowse.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
         this.buttonBrowse.Name = "buttonBrowse";
         this.buttonBrowse.Size = new System.Drawing.Size(62, 26);
         this.buttonBrowse.TabIndex = 2;
         this.buttonBrowse.Text = "Browse...";
         this.buttonBrowse.UseVisualStyleBackColor = true;
         this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);

         this.buttonOpenFolder.Anchor = System.Windows.Forms.AnchorStyles.Right;
         this.buttonOpenFolder.AutoSize = true;
         this.buttonOpenFolder.Height = 26;
         this.buttonOpenFolder.Location = new System.Drawing.Point(356, 21);
         this.buttonOpenFolder.Margin = new System.Windows.Forms.Padding(0);
         this.buttonOpenFolder.Name = "buttonOpenFolder";
         this.buttonOpenFolder.Size = new System.Drawing.Size(58, 26);
         this.buttonOpenFolder.TabIndex = 3;
         this.buttonOpenFolder.Text = "Open";
         this.buttonOpenFolder.UseVisualStyleBackColor = true;
         this.buttonOpenFolder.Click += new System.EventHandler(this.buttonOpenFolder_Click);

         this.tableActions.AutoSize = true;
         this.tableActions.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.tableActions.ColumnCount = 5;
         this.tableActions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
         this.tableActions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
         this.tableActions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
         this.tableActions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
         this.tableActions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
         this.tableActions.Controls.Add(this.buttonPdf, 0, 0);
         this.tableActions.Controls.Add(this.buttonDxf, 1, 0);
         this.tableActions.Controls.Add(this.buttonStp, 2, 0);
         this.tableActions.Controls.Add(this.buttonStl, 3, 0);
         this.tableActions.Controls.Add(this.button3dPdf, 4, 0);
         this.tableActions.Controls.Add(this.buttonExportAll, 0, 1);
         this.tableActions.Dock = System.Windows.Forms.DockStyle.Top;
         this.tableActions.Location = new System.Drawing.Point(0, 52);
         this.tableActions.Margin = new System.Windows.Forms.Padding(0);
         this.tableActions.Name = "tableActions";
         this.tableActions.Padding = new System.Windows.Forms.Padding(6, 2, 6, 2);
         this.tableActions.RowCount = 2;
         this.tableActions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
         this.tableActions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
         this.tableActions.Size = new System.Drawing.Size(420, 70);
         this.tableActions.TabIndex = 1;

         this.buttonPdf.Dock = System.Windows.Forms.DockStyle.Fill;
         this.buttonPdf.Height = 32;
         this.buttonPdf.Location = new System.Drawing.Point(6, 2);
         this.buttonPdf.Margin = new System.Windows.Forms.Padding(0, 0, 2, 2);
         this.buttonPdf.Name = "buttonPdf";
         this.buttonPdf.Size = new System.Drawing.Size(79, 32);
         this.buttonPdf.TabIndex = 0;
         this.buttonPdf.Text = "PDF";
         this.buttonPdf.UseVisualStyleBackColor = true;
         this.buttonPdf.Click += new System.EventHandler(this.buttonPdf_Click);

         this.buttonDxf.Dock = System.Windows.Forms.DockStyle.Fill;
         this.buttonDxf.Height = 32;
         this.buttonDxf.Location = new System.Drawing.Point(87, 2);
         this.buttonDxf.Margin = new System.Windows.Forms.Padding(2, 0, 2, 2);
         this.buttonDxf.Name = "buttonDxf";
         this.buttonDxf.Size = new System.Drawing.Size(77, 32);
         this.buttonDxf.TabIndex = 1;
         this.buttonDxf.Text = "DXF";
         this.buttonDxf.UseVisualStyleBackColor = true;
         this.buttonDxf.Click += new System.EventHandler(this.buttonDxf_Click);

         this.buttonStp.Dock = System.Windows.Forms.DockStyle.Fill;
         this.buttonStp.Height = 32;
         this.buttonStp.Location = new System.Drawing.Point(168, 2);
         this.buttonStp.Margin = new System.Windows.Forms.Padding(2, 0, 2, 2);
         this.buttonStp.Name = "buttonStp";
         this.buttonStp.Size = new System.Drawing.Size(77, 32);
         this.buttonStp.TabIndex = 2;
         this.buttonStp.Text = "STP";
         this.buttonStp.UseVisualStyleBackColor = true;
         this.buttonStp.Click += new System.EventHandler(this.buttonStp_Click);

         this.buttonStl.Dock = System.Windows.Forms.DockStyle.Fill;
         this.buttonStl.Height = 32;
         this.buttonStl.Location = new System.Drawing.Point(249, 2);
         this.buttonStl.Margin = new System.Windows.Forms.Padding(2, 0, 2, 2);
         this.buttonStl.Name = "buttonStl";
         this.buttonStl.Size = new System.Drawing.Size(77, 32);
         this.buttonStl.TabIndex = 3;
         this.buttonStl.Text = "STL";
         this.buttonStl.UseVisualStyleBackColor = true;
         this.buttonStl.Click += new System.EventHandler(this.buttonStl_Click);

         this.button3dPdf.Dock = System.Windows.Forms.DockStyle.Fill;
         this.button3dPdf.Height = 32;
         this.button3dPdf.Location = new System.Drawing.Point(330, 2);
         this.button3dPdf.Margin = new System.Windows.Forms.Padding(2, 0, 0, 2);
         this.button3dPdf.Name = "button3dPdf";
         this.button3dPdf.Size = new System.Drawing.Size(84, 32);
         this.button3dPdf.TabIndex = 4;
         this.button3dPdf.Text = "3D PDF";
         this.button3dPdf.UseVisualStyleBackColor = true;
         this.button3dPdf.Click += new System.EventHandler(this.button3dPdf_Click);

         this.tableActions.SetColumnSpan(this.buttonExportAll, 5);
         this.buttonExportAll.Dock = System.Windows.Forms.DockStyle.Fill;
         this.buttonExportAll.Height = 32;
         this.buttonExportAll.Location = new System.Drawing.Point(6, 36);
         this.buttonExportAll.Margin = new System.Windows.Forms.Padding(0);
         this.buttonExportAll.Name = "buttonExportAll";
         this.buttonExportAll.Size = new System.Drawing.Size(408, 32);
         this.buttonExportAll.TabIndex = 5;
         this.buttonExportAll.Text = "Export All Formats";
         this.buttonExportAll.UseVisualStyleBackColor = true;
         this.buttonExportAll.Click += new System.EventHandler(this.buttonExportAll_Click);

         this.labelStatus.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
         this.labelStatus.AutoSize = true;
         this.labelStatus.ForeColor = System.Drawing.SystemColors.GrayText;
         this.labelStatus.Location = new System.Drawing.Point(0, 122);
         this.labelStatus.Margin = new System.Windows.Forms.Padding(0);
         this.labelStatus.Name = "labelStatus";
         this.labelStatus.Padding = new System.Windows.Forms.Padding(8, 4, 8, 6);
         this.labelStatus.Size = new System.Drawing.Size(420, 25);
         this.labelStatus.TabIndex = 2;
         this.labelStatus.Text = "Select the components to export in the assembly.";

         this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
         this.BackColor = System.Drawing.Color.White;
         this.Controls.Add(this.listComponents);
         this.Controls.Add(this.tableSearch);
         this.Controls.Add(this.panelHeader);
         this.Controls.Add(this.tableBottom);
         this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.MinimumSize = new System.Drawing.Size(340, 300);
         this.Name = "SingleExportPanelUc";
         this.Size = new System.Drawing.Size(420, 480);

         this.panelHeader.ResumeLayout(false);
         this.tableSearch.ResumeLayout(false);
         this.tableSearch.PerformLayout();
         this.tableBottom.ResumeLayout(false);
         this.tableBottom.PerformLayout();
         this.tableOutput.ResumeLayout(false);
         this.tableOutput.PerformLayout();
         this.tableActions.ResumeLayout(false);
         this.ResumeLayout(false);
         this.PerformLayout();
      }
   }
}
