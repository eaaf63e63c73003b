/*
 * Maps a settings INI file onto typed properties and writes them back. Load starts from the
 * private constructor's defaults and reads each section with a fallback per key. It also clamps
 * several numbers and refills empty lists with built-in defaults. It writes the file back once
 * when the file is on an older drawing Rules version or the mass columns were just seeded. Save
 * merges every value into the file's current contents, empties and renumbers list sections, and
 * reports failures through LastSaveError and SaveFailed instead of throwing. Clone and CopyFrom
 * move values between instances, so a dialog can edit a copy and apply it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

#pragma warning disable 8632

namespace BrareTro.Settings {
    /// <summary>
    /// Strongly-typed view over the shell's settings INI.
    /// </summary>
    public sealed class ShellSettings {
        /// <summary>
        /// Section names used as keys in the INI file. A name containing a dot holds the numbered
        /// or keyed entries of one list or map. Load and Save must use the same constant, or a
        /// value written would not be found again.
        /// </summary>
        private const string SectionSelection = "Selection";
        private const string SectionProperties = "Selection.Properties";
        private const string SectionShell = "Shell";
        private const string SectionScreenshot = "Screenshot";
        private const string SectionAutoSave = "AutoSave";
        private const string SectionDiagnostics = "Diagnostics";
        private const string SectionDashboard = "Dashboard";
        private const string SectionReport = "DesignReport";
        private const string SectionReportCategories = "DesignReport.Categories";
        private const string SectionProfiles = "WorkProfiles";
        private const string SectionPanels = "Panels";           // per-panel enabled flags
        private const string SectionAssembly = "Assembly";
        private const string SectionRename = "Rename";
        private const string SectionDrawing = "Drawing";
        private const string SectionDrawingLabels = "DrawingLabels";
        private const string SectionLaser = "Laser";
        /// <summary>
        /// Load reads nothing from this section, and each Save call empties it before writing the
        /// file.
        /// </summary>
        private const string SectionNamingGroups = "NamingGroups"; // retired
        private const string SectionNamingProfiles = "NamingProfiles";
        private const string SectionBlocks = "BlockLibrary";
        private const string SectionBlockOptions = "BlockLibrary.Options";
        private const string SectionWorkspace = "Workspace";
        private const string SectionWorkspaceFolders = "Workspace.Folders";
        private const string SectionBom = "Bom";
        private const string SectionBomColumns = "Bom.Columns";
        private const string SectionTitleBlock = "TitleBlock";
        private const string SectionLicence = "Licence";

        /// <summary>
        /// Accepted values for RenameDestinationChoice. Part is the fallback both for the Load read
        /// and for a null property on Save. Load does not check that a stored value is one of these
        /// three.
        /// </summary>
        public const string RenameDestinationPart = "Part";
        public const string RenameDestinationStandard = "Standard";
        public const string RenameDestinationCommon = "Common";

        /// <summary>
        /// Used by the constructor and as Load fallbacks, and several of them also as null
        /// fallbacks in Save, so changing one here changes all of those places.
        /// </summary>
        public const string DefaultMirrorSuffix = "-1";
        public const int DefaultMachiningWastePercent = 70;
        public const string DefaultPlaceholderMaterials = "Generic, Default";
        public const string DefaultIsolateRuleProperty = "Part Number";
        public const string DefaultMirrorFindSuffix = "_MIR";
        public const int DefaultHoleTableMinHoles = 5;
        public const int DefaultStockWidthMm = 2000;
        public const int DefaultStockHeightMm = 1000;
        public const string DefaultLicenceServerUrl = "https://braretro.example/api/licence/check";
        public const string DefaultUpdateUrl = "https://braretro.example/api/update/latest";

        /// <summary>Drawing section's <c>Rules</c> version; a file below it is re-saved on Load.</summary>
        public const int DrawingRules = 3;

        /// <summary>
        /// Set here at construction and overwritten by Load from the ActiveProfileId key. Load does
        /// not check that a profile with this id exists in NamingProfiles.
        /// </summary>
        public string ActiveNamingProfileId { get; set; } = "hierarchy_7digit";

        /// <summary>
        /// Hover delay in milliseconds. Kept in [Shell] as TooltipDelayMs.
        /// </summary>
        public int TooltipDelayMs { get; set; } = 500;

        /// <summary>
        /// Report category flags from the DesignReport.Categories section. Keys are compared
        /// without regard to case, so "Welds" and "welds" share one entry. A category with no entry
        /// counts as enabled.
        /// </summary>
        private readonly Dictionary<string, bool> _reportCategoryEnabled;
        /// <summary>
        /// Page flags, also compared case-insensitively. It holds only ids that were set explicitly
        /// or read from the Panels section, and Save writes exactly these.
        /// </summary>
        private readonly Dictionary<string, bool> _panelEnabled;
        /// <summary>
        /// Message of the last failure already passed to SaveFailed. It stops repeated failures
        /// with the same message from raising the event again, and a successful Save resets it.
        /// </summary>
        private string _reportedSaveError;

        /// <summary>
        /// A populated-but-unsaved ShellSettings; leaves no field null.
        /// </summary>
        private ShellSettings() {
            // Only scalar defaults are set here and the collections are created empty. The default
            // display properties, work profiles, naming profiles and BOM columns are added by
            // Load, so an instance built here alone has empty lists. Properties not assigned here
            // start as false, such as the laser suffix and text flags and PackSkipStandard.
            ShowThumbnail = true;
            MultiSelect = true;
            ThumbnailHeight = 140;
            ShowSelectionModeButtons = true;
            LastExpandedWidth = 340;
            AutoSwitchPanels = true;
            UiScalePercent = 100;
            UiFontFamily = string.Empty;
            UiLanguage = string.Empty;
            UiTheme = string.Empty;
            TooltipDelayMs = 500;
            DisplayProperties = new List<PropertyDisplayEntry>();
            ScreenshotWidth = 1920;
            ScreenshotHeight = 1080;
            ScreenshotTransparent = false;
            ScreenshotOutputFolder = string.Empty;
            WorkProfiles = new List<WorkProfile>();
            MirrorSuffix = DefaultMirrorSuffix;
            MachiningWastePercent = DefaultMachiningWastePercent;
            PlaceholderMaterials = DefaultPlaceholderMaterials;
            IsolateRuleProperty = DefaultIsolateRuleProperty;
            IsolateRuleMatch = string.Empty;
            IsolateRuleValue = string.Empty;
            RenameDestinationFolder = string.Empty;
            RenameCommonPartsFolder = string.Empty;
            RenameProcessDrawing = true;
            RenameDestinationChoice = RenameDestinationPart;
            RenameAll = true;
            RenameDynamic = true;
            RenameCompanyCode = string.Empty;
            RenameProjectCode = string.Empty;
            RenameMirrorFindSuffix = DefaultMirrorFindSuffix;
            RenameUpdateMainAssembly = false;
            RenameMainAssemblyPath = string.Empty;
            CopyImportedComponents = true;
            NamingProfiles = new List<NamingProfile>();
            TitleBlock = new TitleBlockInfo();
            BomColumns = new List<BomColumn>();
            BomOutputFolder = string.Empty;
            BomFileName = string.Empty;
            BomOpenAfterExport = true;
            BomExcludePhantomAndReference = true;
            BomIncludeSubAssemblies = true;
            BomRequireAuthority = false;
            BomRenderMissingThumbnails = true;
            BomIncludeMass = true;
            BomMassColumnsSeeded = false;
            BlockLibraryFiles = new List<string>();
            BearingLibraryOffered = false;
            WorkspaceFolders = new List<string>();
            WorkspaceIncludeSubfolders = false;
            WorkspaceCopyWholeTree = true;
            _panelEnabled = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            DrawingTemplatePath = string.Empty;
            DrawingStockWidthMm = DefaultStockWidthMm;
            DrawingStockHeightMm = DefaultStockHeightMm;
            DrawingAssemblyTemplatePath = string.Empty;
            DrawingLaserTemplatePath = string.Empty;
            DrawingPaperSize = string.Empty;
            DrawingPrecision = -1;
            DrawingHoleTableMinHoles = DefaultHoleTableMinHoles;
            DrawingDrawBoughtInParts = false;
            BatchDrawingKinds = string.Empty;
            BatchDrawingOverwrite = false;
            DrawingLaserSheetSeparate = false;
            // Unlike the two flag dictionaries, this map uses the default comparer, so label keys
            // that differ only in case are kept as separate entries.
            DrawingLabels = new Dictionary<string, string>();
            LaserMethod = "OneFolder";
            LaserBendLines = true;
            AutoSaveReminderOn = false;
            AutoSaveIntervalMinutes = 15;
            LogActivity = true;
            DashboardOn = false;
            DashboardShowIdw = true;
            DashboardShowPdf = true;
            DashboardShowStep = true;
            DashboardShowDxf = true;
            ReportLogoPath = string.Empty;
            ReportOutputFolder = string.Empty;
            LicenceServerUrl = DefaultLicenceServerUrl;
            UpdateUrl = DefaultUpdateUrl;
            _reportCategoryEnabled = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        }

        public bool ShowThumbnail { get; set; }
        public bool MultiSelect { get; set; }
        public int ThumbnailHeight { get; set; }
        public bool ShowSelectionModeButtons { get; set; }
        /// <summary>
        /// The constructor creates this list once and it is kept. Load, Clone and CopyFrom change
        /// its contents rather than replacing it, so a reference held by a caller stays current.
        /// </summary>
        public List<PropertyDisplayEntry> DisplayProperties { get; private set; }
        public string ScreenshotOutputFolder { get; set; }
        public int ScreenshotWidth { get; set; }
        public int ScreenshotHeight { get; set; }
        public bool ScreenshotTransparent { get; set; }

        public string RenameDestinationFolder { get; set; }
        public string RenameCommonPartsFolder { get; set; }
        public string MirrorSuffix { get; set; }
        /// <summary>
        /// Load keeps this within 1 to 99. Values assigned in code are not clamped and are saved as
        /// given.
        /// </summary>
        public int MachiningWastePercent { get; set; }
        public string PlaceholderMaterials { get; set; }
        public string IsolateRuleProperty { get; set; }
        public string IsolateRuleMatch { get; set; }
        public string IsolateRuleValue { get; set; }
        public bool RenameProcessDrawing { get; set; }
        /// <summary>
        /// Expected to hold one of the RenameDestination constants. Load takes whatever string is
        /// stored, with Part as the GetString fallback.
        /// </summary>
        public string RenameDestinationChoice { get; set; }
        public bool RenameAll { get; set; }
        public bool RenameDynamic { get; set; }
        public string RenameCompanyCode { get; set; }
        public string RenameProjectCode { get; set; }
        public string RenameMirrorFindSuffix { get; set; }
        public bool RenameUpdateMainAssembly { get; set; }
        public string RenameMainAssemblyPath { get; set; }
        public bool CopyImportedComponents { get; set; }
        public List<NamingProfile> NamingProfiles { get; private set; }
        public List<string> BlockLibraryFiles { get; private set; }

        /// <summary>Set once the user has been offered the bearing block library.</summary>
        public bool BearingLibraryOffered { get; set; }
        public List<string> WorkspaceFolders { get; private set; }
        public bool WorkspaceIncludeSubfolders { get; set; }
        public bool WorkspaceCopyWholeTree { get; set; }

        public List<BomColumn> BomColumns { get; private set; }
        public string BomOutputFolder { get; set; }
        public string BomFileName { get; set; }
        public bool BomOpenAfterExport { get; set; }
        public bool BomExcludePhantomAndReference { get; set; }
        public bool BomIncludeSubAssemblies { get; set; }
        public bool BomRequireAuthority { get; set; }
        public bool BomRenderMissingThumbnails { get; set; }

        /// <summary>Whether the bill of materials export includes mass.</summary>
        public bool BomIncludeMass { get; set; }

        /// <summary>Whether the mass columns have already been added to <see cref="BomColumns"/> once.</summary>
        public bool BomMassColumnsSeeded { get; set; }

        public string DrawingTemplatePath { get; set; }
        /// <summary>
        /// Load replaces zero or negative stored sizes with the defaults through PositiveOr.
        /// </summary>
        public int DrawingStockWidthMm { get; set; }
        public int DrawingStockHeightMm { get; set; }
        public string DrawingAssemblyTemplatePath { get; set; }
        public string DrawingLaserTemplatePath { get; set; }
        public string DrawingPaperSize { get; set; }
        /// <summary>
        /// Load clamps this to -1 through 4. The constructor and the Load fallback both use -1.
        /// </summary>
        public int DrawingPrecision { get; set; }
        /// <summary>
        /// Load clamps this to 0 through 99, with 5 as the fallback.
        /// </summary>
        public int DrawingHoleTableMinHoles { get; set; }
        public bool DrawingDrawBoughtInParts { get; set; }

        public string BatchDrawingKinds { get; set; }

        public bool BatchDrawingOverwrite { get; set; }

        public bool DrawingLaserSheetSeparate { get; set; }

        /// <summary>
        /// Drawing label texts keyed by identifier; blank entries are not loaded.
        /// </summary>
        public Dictionary<string, string> DrawingLabels { get; private set; }

        /// <summary>
        /// Holds "OneFolder" unless the file or a caller sets another value. Save also writes
        /// "OneFolder" when this is null.
        /// </summary>
        public string LaserMethod { get; set; }
        /// <summary>
        /// These flags and PackSkipStandard are not set in the constructor, so they start as false,
        /// and Load reads each of them with false as its fallback.
        /// </summary>
        public bool LaserSuffixThickness { get; set; }
        public bool LaserSuffixQuantity { get; set; }
        public bool LaserTextThickness { get; set; }
        public bool LaserTextQuantity { get; set; }
        public bool LaserTextMaterial { get; set; }
        public bool LaserTextScale { get; set; }
        public bool LaserTextPartNumber { get; set; }
        public bool LaserBendLines { get; set; }
        public bool PackSkipStandard { get; set; }

        /// <summary>Diagnostics: whether activity is logged.</summary>
        public bool LogActivity { get; set; }

        /// <summary>AutoSave tab's reminder-on flag.</summary>
        public bool AutoSaveReminderOn { get; set; }

        /// <summary>AutoSave tab's minutes between reminders.</summary>
        public int AutoSaveIntervalMinutes { get; set; }

        /// <summary>
        /// Dashboard tab's feature-on flag.
        /// </summary>
        public bool DashboardOn { get; set; }

        public bool DashboardShowIdw { get; set; }
        public bool DashboardShowPdf { get; set; }
        public bool DashboardShowStep { get; set; }
        public bool DashboardShowDxf { get; set; }

        /// <summary>DesignReport tab's logo file.</summary>
        public string ReportLogoPath { get; set; }

        /// <summary>DesignReport tab's output folder.</summary>
        public string ReportOutputFolder { get; set; }

        /// <summary>
        /// The setter accepts null. Save, Clone and CopyFrom each substitute a new TitleBlockInfo
        /// in that case instead of dereferencing null.
        /// </summary>
        public TitleBlockInfo TitleBlock { get; set; }

        /// <summary>Licence tab's server, which "Check licence" posts the machine code to.</summary>
        public string LicenceServerUrl { get; set; }

        /// <summary>Licence tab's update address, which "Check for updates" reads the latest release from.</summary>
        public string UpdateUrl { get; set; }

        /// <summary>
        /// Whether a given DesignReport category is enabled. Defaults to true.
        /// </summary>
        public bool IsReportCategoryEnabled(string category) {
            // A null or empty category is reported as enabled without a lookup, because a
            // Dictionary does not accept a null key.
            if (string.IsNullOrEmpty(category)) {
                return true;
            }

            bool enabled;
            // A category that was never recorded defaults to enabled, so a new category is shown
            // without needing any entry in the file.
            if (!_reportCategoryEnabled.TryGetValue(category, out enabled)) {
                return true;
            }

            return enabled;
        }

        /// <summary>
        /// Empty names are ignored, which matches IsReportCategoryEnabled reporting them as enabled
        /// anyway.
        /// </summary>
        public void SetReportCategoryEnabled(string category, bool enabled) {
            if (!string.IsNullOrEmpty(category)) {
                _reportCategoryEnabled[category] = enabled;
            }
        }

        /// <summary>
        /// Per-page enabled flag by page id; defaults to true for anything not yet recorded.
        /// </summary>
        public bool IsPageEnabled(string pageId) {
            // Same rule as for report categories: a null or empty id is reported as enabled.
            if (string.IsNullOrEmpty(pageId)) {
                return true;
            }

            bool enabled;
            // Returns true when the id is missing, or when it is present and stored as true. For
            // example, no entry gives true and a stored false gives false.
            return !_panelEnabled.TryGetValue(pageId, out enabled) || enabled;
        }

        public void SetPageEnabled(string pageId, bool enabled) {
            if (string.IsNullOrEmpty(pageId)) {
                return;
            }

            // Storing true still records the id, so it appears in ConfiguredPageIds and is written
            // to the Panels section on the next Save.
            _panelEnabled[pageId] = enabled;
        }

        /// <summary>
        /// Every page id with an explicit setting.
        /// </summary>
        public IEnumerable<string> ConfiguredPageIds {
            // Returns a copy of the keys, so a caller can call SetPageEnabled while iterating
            // without invalidating the enumeration.
            get { return _panelEnabled.Keys.ToList(); }
        }

        /// <summary>User-defined and built-in work profiles.</summary>
        public List<WorkProfile> WorkProfiles { get; private set; }

        /// <summary>Remembered sidebar width.</summary>
        public int LastExpandedWidth { get; set; }

        public bool AutoSwitchPanels { get; set; }

        /// <summary>UI scaling percent; 100 = unscaled.</summary>
        public int UiScalePercent { get; set; }

        /// <summary>
        /// UI font family name.
        /// </summary>
        public string UiFontFamily { get; set; }

        /// <summary>
        /// Window/control language.
        /// </summary>
        public string UiLanguage { get; set; }

        /// <summary>
        /// Color theme name.
        /// </summary>
        public string UiTheme { get; set; }

        /// <summary>Absolute path of the INI file backing this instance.</summary>
        public string FilePath { get; private set; }

        /// <summary>Absolute path of the shell's shared settings INI file.</summary>
        public static string DefaultFilePath {
            // Built from the current user's application-data folder plus a fixed subfolder and
            // file name. Load uses it when the path given is null, empty or whitespace.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BrareTro", "settings.ini"); }
        }

        /// <summary>
        /// Guards sizes read from the file. PositiveOr(0, 2000) and PositiveOr(-5, 2000) both give
        /// 2000, while PositiveOr(1500, 2000) gives 1500.
        /// </summary>
        private static int PositiveOr(int value, int fallback) {
            return value <= 0 ? fallback : value;
        }

        /// <summary>
        /// An unreadable file does not make Load throw: the failure is logged and defaults are
        /// returned. The order of steps matters in places. BOM columns are read before
        /// SeedMassColumns, and upgradeRules is gathered from two checks before the final optional
        /// Save.
        /// </summary>
        public static ShellSettings Load(string path = null) {
            ShellSettings settings = new ShellSettings();
            // FilePath is fixed before reading, so the fallback instance and any later Save use
            // the same file even when reading fails.
            settings.FilePath = string.IsNullOrWhiteSpace(path) ? DefaultFilePath : path;

            IniFile ini;
            try {
                ini = IniFile.Load(settings.FilePath);
            } catch (Exception ex) {
                // In this fallback the lists get their built-in defaults directly and no
                // write-back happens. The file on disk is left untouched until a caller saves.
                Diagnostics.ErrorLog.Write(ex, "reading the settings");
                settings.DisplayProperties.AddRange(CreateDefaultProperties());
                settings.WorkProfiles.AddRange(WorkProfile.CreateBuiltIns());
                settings.NamingProfiles.AddRange(NamingProfile.CreateDefaultProfiles());
                settings.BomColumns.AddRange(BomColumn.CreateDefaults());
                return settings;
            }

            settings.ShowThumbnail = ini.GetBool(SectionSelection, "ShowThumbnail", true);
            settings.MultiSelect = ini.GetBool(SectionSelection, "MultiSelect", true);

            // Files written before selection Version 2 get multi-select switched on.
            if (ini.GetInt(SectionSelection, "Version", 1) < 2) {
                // Each successful Save writes Version 2, so once a file has been saved the stored
                // MultiSelect value is used as read.
                settings.MultiSelect = true;
            }

            settings.ThumbnailHeight = ini.GetInt(SectionSelection, "ThumbnailHeight", 140);
            settings.ShowSelectionModeButtons = ini.GetBool(SectionSelection, "ShowSelectionModeButtons", true);
            settings.LastExpandedWidth = ini.GetInt(SectionShell, "ExpandedWidth", 340);
            settings.AutoSwitchPanels = ini.GetBool(SectionShell, "AutoSwitchPanels", true);
            settings.UiScalePercent = ini.GetInt(SectionShell, "UiScalePercent", 100);
            settings.UiFontFamily = ini.GetString(SectionShell, "UiFontFamily", string.Empty);
            settings.UiLanguage = ini.GetString(SectionShell, "UiLanguage", string.Empty);
            settings.UiTheme = ini.GetString(SectionShell, "UiTheme", string.Empty);
            // Clamped to 50–5000 ms. A stored 10 becomes 50, 9000 becomes 5000, and the fallback
            // is 500.
            settings.TooltipDelayMs = Math.Max(50, Math.Min(5000, ini.GetInt(SectionShell, "TooltipDelayMs", 500)));

            // Each value in Selection.Properties is one serialized entry, and the key only serves
            // to fetch it. Entries that deserialize to null or have a blank property name are
            // dropped.
            foreach (string key in ini.GetKeys(SectionProperties)) {
                PropertyDisplayEntry entry = PropertyDisplayEntry.Deserialize(ini.GetString(SectionProperties, key, string.Empty));
                if (entry != null && !string.IsNullOrWhiteSpace(entry.PropertyName)) {
                    settings.DisplayProperties.Add(entry);
                }
            }

            // An empty list is replaced by the defaults here, so an emptied DisplayProperties list
            // does not survive a reload. Save clears the section, and the next Load finds nothing
            // and restores the eight default entries.
            if (settings.DisplayProperties.Count == 0) {
                settings.DisplayProperties.AddRange(CreateDefaultProperties());
            }

            settings.ScreenshotOutputFolder = ini.GetString(SectionScreenshot, "OutputFolder", string.Empty);
            settings.ScreenshotWidth = ini.GetInt(SectionScreenshot, "Width", 1920);
            settings.ScreenshotHeight = ini.GetInt(SectionScreenshot, "Height", 1080);
            settings.ScreenshotTransparent = ini.GetBool(SectionScreenshot, "Transparent", false);
            settings.LogActivity = ini.GetBool(SectionDiagnostics, "LogActivity", true);
            settings.AutoSaveReminderOn = ini.GetBool(SectionAutoSave, "ReminderOn", false);
            settings.AutoSaveIntervalMinutes = ini.GetInt(SectionAutoSave, "IntervalMinutes", 15);
            settings.DashboardOn = ini.GetBool(SectionDashboard, "On", false);
            settings.DashboardShowIdw = ini.GetBool(SectionDashboard, "ShowIdw", true);
            settings.DashboardShowPdf = ini.GetBool(SectionDashboard, "ShowPdf", true);
            settings.DashboardShowStep = ini.GetBool(SectionDashboard, "ShowStep", true);
            settings.DashboardShowDxf = ini.GetBool(SectionDashboard, "ShowDxf", true);
            settings.ReportLogoPath = ini.GetString(SectionReport, "LogoPath", string.Empty);
            settings.ReportOutputFolder = ini.GetString(SectionReport, "OutputFolder", string.Empty);
            // Both licence addresses fall back to the built-in defaults when GetString has no
            // stored value to return.
            settings.LicenceServerUrl = ini.GetString(SectionLicence, "ServerUrl", DefaultLicenceServerUrl);
            settings.UpdateUrl = ini.GetString(SectionLicence, "UpdateUrl", DefaultUpdateUrl);
            // Every key in the categories section is taken as a category name, with true as the
            // GetBool fallback.
            foreach (string key in ini.GetKeys(SectionReportCategories)) {
                settings._reportCategoryEnabled[key] = ini.GetBool(SectionReportCategories, key, true);
            }

            // Work profiles that deserialize to null are skipped. If none remain, the built-in
            // profiles are added below, so a file with no usable profiles still gets the
            // built-ins.
            foreach (string key in ini.GetKeys(SectionProfiles)) {
                WorkProfile profile = WorkProfile.Deserialize(ini.GetString(SectionProfiles, key, string.Empty));
                if (profile != null) {
                    settings.WorkProfiles.Add(profile);
                }
            }
            if (settings.WorkProfiles.Count == 0) {
                settings.WorkProfiles.AddRange(WorkProfile.CreateBuiltIns());
            }

            settings.MirrorSuffix = ini.GetString(SectionAssembly, "MirrorSuffix", DefaultMirrorSuffix);
            settings.PlaceholderMaterials = ini.GetString(SectionAssembly, "PlaceholderMaterials", DefaultPlaceholderMaterials);
            settings.IsolateRuleProperty = ini.GetString(SectionAssembly, "IsolateRuleProperty", DefaultIsolateRuleProperty);
            settings.IsolateRuleMatch = ini.GetString(SectionAssembly, "IsolateRuleMatch", string.Empty);
            settings.IsolateRuleValue = ini.GetString(SectionAssembly, "IsolateRuleValue", string.Empty);
            int wastePercent = ini.GetInt(SectionAssembly, "MachiningWastePercent", DefaultMachiningWastePercent);
            // Clamped to 1–99: a stored 0 becomes 1, 150 becomes 99, and 70 stays 70.
            settings.MachiningWastePercent = wastePercent < 1 ? 1 : (wastePercent > 99 ? 99 : wastePercent);
            settings.RenameDestinationFolder = ini.GetString(SectionRename, "DestinationFolder", string.Empty);
            settings.RenameCommonPartsFolder = ini.GetString(SectionRename, "CommonPartsFolder", string.Empty);
            settings.RenameProcessDrawing = ini.GetBool(SectionRename, "ProcessDrawing", true);
            settings.RenameDestinationChoice = ini.GetString(SectionRename, "DestinationChoice", RenameDestinationPart);
            settings.RenameAll = ini.GetBool(SectionRename, "RenameAll", true);
            settings.RenameDynamic = ini.GetBool(SectionRename, "Dynamic", true);
            settings.RenameCompanyCode = ini.GetString(SectionRename, "CompanyCode", string.Empty);
            settings.RenameProjectCode = ini.GetString(SectionRename, "ProjectCode", string.Empty);
            settings.RenameMirrorFindSuffix = ini.GetString(SectionRename, "MirrorFindSuffix", DefaultMirrorFindSuffix);
            settings.RenameUpdateMainAssembly = ini.GetBool(SectionRename, "UpdateMainAssembly", false);
            settings.RenameMainAssemblyPath = ini.GetString(SectionRename, "MainAssemblyPath", string.Empty);
            settings.CopyImportedComponents = ini.GetBool(SectionRename, "CopyImportedComponents", true);
            settings.DrawingTemplatePath = ini.GetString(SectionDrawing, "TemplatePath", string.Empty);
            // Zero or negative stored sizes fall back to 2000 by 1000 mm.
            settings.DrawingStockWidthMm = PositiveOr(ini.GetInt(SectionDrawing, "StockWidthMm", DefaultStockWidthMm), DefaultStockWidthMm);
            settings.DrawingStockHeightMm = PositiveOr(ini.GetInt(SectionDrawing, "StockHeightMm", DefaultStockHeightMm), DefaultStockHeightMm);
            settings.DrawingAssemblyTemplatePath = ini.GetString(SectionDrawing, "AssemblyTemplatePath", string.Empty);
            settings.DrawingLaserTemplatePath = ini.GetString(SectionDrawing, "LaserTemplatePath", string.Empty);
            settings.DrawingPaperSize = ini.GetString(SectionDrawing, "PaperSize", string.Empty);
            // Precision is kept within -1 to 4. For example, 6 becomes 4 and -3 becomes -1.
            settings.DrawingPrecision = Math.Max(-1, Math.Min(4, ini.GetInt(SectionDrawing, "Precision", -1)));
            // The hole table minimum is kept within 0 to 99, so a negative value becomes 0 and 150
            // becomes 99.
            settings.DrawingHoleTableMinHoles = Math.Max(0, Math.Min(99, ini.GetInt(SectionDrawing, "HoleTableMinHoles", DefaultHoleTableMinHoles)));
            settings.DrawingDrawBoughtInParts = ini.GetBool(SectionDrawing, "DrawBoughtInParts", false);
            settings.BatchDrawingKinds = ini.GetString(SectionDrawing, "BatchKinds", string.Empty);
            settings.BatchDrawingOverwrite = ini.GetBool(SectionDrawing, "BatchOverwrite", false);
            settings.DrawingLaserSheetSeparate = ini.GetBool(SectionDrawing, "LaserSheetSeparate", false);
            // Blank label values are skipped. This is how labels that Save blanked drop out of
            // DrawingLabels on the next Load.
            foreach (string labelKey in ini.GetKeys(SectionDrawingLabels)) {
                string labelText = ini.GetString(SectionDrawingLabels, labelKey, string.Empty);
                if (!string.IsNullOrWhiteSpace(labelText)) {
                    settings.DrawingLabels[labelKey] = labelText;
                }
            }
            settings.LaserMethod = ini.GetString(SectionLaser, "Method", "OneFolder");
            settings.LaserSuffixThickness = ini.GetBool(SectionLaser, "SuffixThickness", false);
            settings.LaserSuffixQuantity = ini.GetBool(SectionLaser, "SuffixQuantity", false);
            settings.LaserTextThickness = ini.GetBool(SectionLaser, "TextThickness", false);
            settings.LaserTextQuantity = ini.GetBool(SectionLaser, "TextQuantity", false);
            settings.LaserTextMaterial = ini.GetBool(SectionLaser, "TextMaterial", false);
            settings.LaserTextScale = ini.GetBool(SectionLaser, "TextScale", false);
            settings.LaserTextPartNumber = ini.GetBool(SectionLaser, "TextPartNumber", false);
            settings.LaserBendLines = ini.GetBool(SectionLaser, "BendLines", true);
            settings.PackSkipStandard = ini.GetBool(SectionLaser, "PackSkipStandard", false);
            // A file on an older Rules version is re-saved at the end of Load.
            bool upgradeRules = ini.GetInt(SectionDrawing, "Rules", 1) < DrawingRules;

            // The title block is stored as one serialized string under a single Fields key, not as
            // one key per field.
            settings.TitleBlock = TitleBlockInfo.Deserialize(
                ini.GetString(SectionTitleBlock, "Fields", string.Empty));
            settings.BomOutputFolder = ini.GetString(SectionBom, "OutputFolder", string.Empty);
            settings.BomFileName = ini.GetString(SectionBom, "FileName", string.Empty);
            settings.BomOpenAfterExport = ini.GetBool(SectionBom, "OpenAfterExport", true);
            settings.BomExcludePhantomAndReference = ini.GetBool(SectionBom, "ExcludePhantomAndReference", true);
            settings.BomIncludeSubAssemblies = ini.GetBool(SectionBom, "IncludeSubAssemblies", true);
            settings.BomRequireAuthority = ini.GetBool(SectionBom, "RequireAuthority", false);
            settings.BomRenderMissingThumbnails = ini.GetBool(SectionBom, "RenderMissingThumbnails", true);
            settings.BomIncludeMass = ini.GetBool(SectionBom, "IncludeMass", true);
            settings.BomMassColumnsSeeded = ini.GetBool(SectionBom, "MassColumnsSeeded", false);
            // Columns load like profiles: entries that deserialize to null are skipped, and an
            // empty result is replaced by the defaults.
            foreach (string key in ini.GetKeys(SectionBomColumns)) {
                BomColumn column = BomColumn.Deserialize(ini.GetString(SectionBomColumns, key, string.Empty));
                if (column != null) {
                    settings.BomColumns.Add(column);
                }
            }
            // This must run before SeedMassColumns, so that check compares against the final
            // column list, defaults included. Otherwise the defaults would be added after the mass
            // columns.
            if (settings.BomColumns.Count == 0) {
                settings.BomColumns.AddRange(BomColumn.CreateDefaults());
            }
            // Adding the mass columns for the first time also calls for a save.
            upgradeRules |= settings.SeedMassColumns();

            // The active profile id lives in the same section as the profiles. Its key is skipped
            // here, case-insensitively, and read separately below. Every other key is treated as a
            // serialized profile.
            foreach (string key in ini.GetKeys(SectionNamingProfiles)) {
                if (string.Equals(key, "ActiveProfileId", StringComparison.OrdinalIgnoreCase)) {
                    continue;
                }
                NamingProfile profile = NamingProfile.Deserialize(
                    ini.GetString(SectionNamingProfiles, key, string.Empty));
                if (profile != null) {
                    settings.NamingProfiles.Add(profile);
                }
            }
            // A file without usable naming profiles gets the default set, just like work profiles
            // and BOM columns.
            if (settings.NamingProfiles.Count == 0) {
                settings.NamingProfiles.AddRange(NamingProfile.CreateDefaultProfiles());
            }

            // Read after the profiles; its fallback is the same id the property initializer uses.
            settings.ActiveNamingProfileId = ini.GetString(SectionNamingProfiles, "ActiveProfileId",
                "hierarchy_7digit");
            // Block library paths are added in the order GetKeys returns their keys, and blank
            // values are skipped. The key names carry no meaning beyond fetching the value.
            foreach (string key in ini.GetKeys(SectionBlocks)) {
                string blockFile = ini.GetString(SectionBlocks, key, string.Empty);
                if (!string.IsNullOrWhiteSpace(blockFile)) {
                    settings.BlockLibraryFiles.Add(blockFile);
                }
            }
            // Kept in its own options section because Save clears and renumbers the BlockLibrary
            // section; a flag stored there would be wiped on every save.
            settings.BearingLibraryOffered = ini.GetBool(SectionBlockOptions, "BearingLibraryOffered", false);

            settings.WorkspaceIncludeSubfolders = ini.GetBool(SectionWorkspace, "IncludeSubfolders", false);
            settings.WorkspaceCopyWholeTree = ini.GetBool(SectionWorkspace, "CopyWholeTree", true);
            // Workspace folders load the same way as block files, skipping blank values.
            foreach (string key in ini.GetKeys(SectionWorkspaceFolders)) {
                string folder = ini.GetString(SectionWorkspaceFolders, key, string.Empty);
                if (!string.IsNullOrWhiteSpace(folder)) {
                    settings.WorkspaceFolders.Add(folder);
                }
            }

            // Each key in the Panels section becomes a page id, with true as the GetBool fallback.
            foreach (string key in ini.GetKeys(SectionPanels)) {
                settings._panelEnabled[key] = ini.GetBool(SectionPanels, key, true);
            }

            // Persist the upgraded values once.
            if (upgradeRules) {
                // The instance was created inside Load, so SaveFailed has no subscribers yet. A
                // failed write-back shows only through LastSaveError, and Load still returns the
                // settings.
                settings.Save();
            }

            return settings;
        }

        /// <summary>
        /// Raised at most once per distinct save error message; exceptions thrown by the
        /// handler are swallowed.
        /// </summary>
        public event EventHandler<SettingsSaveFailedEventArgs> SaveFailed;

        /// <summary>
        /// The last <see cref="Save"/>'s failure message; null after a successful save.
        /// </summary>
        public string LastSaveError { get; private set; }

        /// <summary>
        /// Returns true on success and false when anything inside the write throws; exceptions are
        /// caught, not rethrown. List sections are emptied with ClearSection before they are
        /// rewritten, while scalar keys are set one by one.
        /// </summary>
        public bool Save() {
            try {
                // Starts from the existing file's contents rather than an empty file, so the
                // values below are merged into what is already there.
                IniFile ini = IniFile.Load(FilePath);

                ini.SetBool(SectionSelection, "ShowThumbnail", ShowThumbnail);
                ini.SetBool(SectionSelection, "MultiSelect", MultiSelect);
                // Marks the file with the current selection format, which stops Load from forcing
                // MultiSelect on again.
                ini.SetInt(SectionSelection, "Version", 2);
                ini.SetInt(SectionSelection, "ThumbnailHeight", ThumbnailHeight);
                ini.SetBool(SectionSelection, "ShowSelectionModeButtons", ShowSelectionModeButtons);
                ini.SetInt(SectionShell, "ExpandedWidth", LastExpandedWidth);
                ini.SetBool(SectionShell, "AutoSwitchPanels", AutoSwitchPanels);
                ini.SetInt(SectionShell, "UiScalePercent", UiScalePercent);
                ini.Set(SectionShell, "UiFontFamily", UiFontFamily ?? string.Empty);
                ini.Set(SectionShell, "UiLanguage", UiLanguage ?? string.Empty);
                ini.Set(SectionShell, "UiTheme", UiTheme ?? string.Empty);
                ini.SetInt(SectionShell, "TooltipDelayMs", TooltipDelayMs);
                // Clearing first removes entries for items deleted from the list. Without it, a
                // list shrunk from five to four would leave Property05 in the file, and that entry
                // would come back on the next Load.
                ini.ClearSection(SectionProperties);
                for (int index = 0; index < DisplayProperties.Count; index++) {
                    // Keys are numbered from 1 with at least two digits: index 0 gives Property01,
                    // index 9 gives Property10, and index 99 gives Property100.
                    ini.Set(SectionProperties, "Property" + (index + 1).ToString("00"), DisplayProperties[index].Serialize());
                }

                ini.Set(SectionScreenshot, "OutputFolder", ScreenshotOutputFolder ?? string.Empty);
                ini.SetInt(SectionScreenshot, "Width", ScreenshotWidth);
                ini.SetInt(SectionScreenshot, "Height", ScreenshotHeight);
                ini.SetBool(SectionScreenshot, "Transparent", ScreenshotTransparent);
                ini.SetBool(SectionDiagnostics, "LogActivity", LogActivity);
                ini.SetBool(SectionAutoSave, "ReminderOn", AutoSaveReminderOn);
                ini.SetInt(SectionAutoSave, "IntervalMinutes", AutoSaveIntervalMinutes);
                ini.SetBool(SectionDashboard, "On", DashboardOn);
                ini.SetBool(SectionDashboard, "ShowIdw", DashboardShowIdw);
                ini.SetBool(SectionDashboard, "ShowPdf", DashboardShowPdf);
                ini.SetBool(SectionDashboard, "ShowStep", DashboardShowStep);
                ini.SetBool(SectionDashboard, "ShowDxf", DashboardShowDxf);
                ini.Set(SectionReport, "LogoPath", ReportLogoPath ?? string.Empty);
                ini.Set(SectionReport, "OutputFolder", ReportOutputFolder ?? string.Empty);
                // A null address is written as the default rather than blank, so the next Load
                // restores the built-in address.
                ini.Set(SectionLicence, "ServerUrl", LicenceServerUrl ?? DefaultLicenceServerUrl);
                ini.Set(SectionLicence, "UpdateUrl", UpdateUrl ?? DefaultUpdateUrl);
                // Rewriting from the dictionary keeps this section identical to the in-memory
                // category flags.
                ini.ClearSection(SectionReportCategories);
                foreach (KeyValuePair<string, bool> category in _reportCategoryEnabled) {
                    ini.SetBool(SectionReportCategories, category.Key, category.Value);
                }

                ini.ClearSection(SectionProfiles);
                for (int index = 0; index < WorkProfiles.Count; index++) {
                    ini.Set(SectionProfiles, "Profile" + (index + 1).ToString("00"), WorkProfiles[index].Serialize());
                }
                ini.Set(SectionAssembly, "MirrorSuffix", MirrorSuffix ?? DefaultMirrorSuffix);
                ini.SetInt(SectionAssembly, "MachiningWastePercent", MachiningWastePercent);
                ini.Set(SectionAssembly, "PlaceholderMaterials", PlaceholderMaterials ?? DefaultPlaceholderMaterials);
                ini.Set(SectionAssembly, "IsolateRuleProperty", IsolateRuleProperty ?? DefaultIsolateRuleProperty);
                ini.Set(SectionAssembly, "IsolateRuleMatch", IsolateRuleMatch ?? string.Empty);
                ini.Set(SectionAssembly, "IsolateRuleValue", IsolateRuleValue ?? string.Empty);
                ini.Set(SectionRename, "DestinationFolder", RenameDestinationFolder ?? string.Empty);
                ini.Set(SectionRename, "CommonPartsFolder", RenameCommonPartsFolder ?? string.Empty);
                ini.SetBool(SectionRename, "ProcessDrawing", RenameProcessDrawing);
                ini.Set(SectionRename, "DestinationChoice", RenameDestinationChoice ?? RenameDestinationPart);
                ini.SetBool(SectionRename, "RenameAll", RenameAll);
                ini.SetBool(SectionRename, "Dynamic", RenameDynamic);
                ini.Set(SectionRename, "CompanyCode", RenameCompanyCode ?? string.Empty);
                ini.Set(SectionRename, "ProjectCode", RenameProjectCode ?? string.Empty);
                ini.Set(SectionRename, "MirrorFindSuffix", RenameMirrorFindSuffix ?? string.Empty);
                ini.SetBool(SectionRename, "UpdateMainAssembly", RenameUpdateMainAssembly);
                ini.Set(SectionRename, "MainAssemblyPath", RenameMainAssemblyPath ?? string.Empty);
                ini.SetBool(SectionRename, "CopyImportedComponents", CopyImportedComponents);
                ini.Set(SectionDrawing, "TemplatePath", DrawingTemplatePath ?? string.Empty);
                // Writing the current Rules version stops the next Load from asking for a
                // write-back again.
                ini.SetInt(SectionDrawing, "Rules", DrawingRules);
                ini.SetInt(SectionDrawing, "StockWidthMm", DrawingStockWidthMm);
                ini.SetInt(SectionDrawing, "StockHeightMm", DrawingStockHeightMm);
                ini.Set(SectionDrawing, "AssemblyTemplatePath", DrawingAssemblyTemplatePath ?? string.Empty);
                ini.Set(SectionDrawing, "LaserTemplatePath", DrawingLaserTemplatePath ?? string.Empty);
                ini.Set(SectionDrawing, "PaperSize", DrawingPaperSize ?? string.Empty);
                ini.SetInt(SectionDrawing, "Precision", DrawingPrecision);
                ini.SetInt(SectionDrawing, "HoleTableMinHoles", DrawingHoleTableMinHoles);
                ini.SetBool(SectionDrawing, "DrawBoughtInParts", DrawingDrawBoughtInParts);
                ini.Set(SectionDrawing, "BatchKinds", BatchDrawingKinds ?? string.Empty);
                ini.SetBool(SectionDrawing, "BatchOverwrite", BatchDrawingOverwrite);
                ini.SetBool(SectionDrawing, "LaserSheetSeparate", DrawingLaserSheetSeparate);
                // Labels no longer present are blanked rather than removed.
                foreach (string staleKey in ini.GetKeys(SectionDrawingLabels).ToList()) {
                    // The keys are copied with ToList first because Set writes into the section
                    // being enumerated. Blanking is enough here, because Load skips blank values
                    // and the key no longer reaches DrawingLabels.
                    if (!DrawingLabels.ContainsKey(staleKey)) {
                        ini.Set(SectionDrawingLabels, staleKey, string.Empty);
                    }
                }
                // A null label value is written as empty, so it also drops out on reload.
                foreach (KeyValuePair<string, string> labelEntry in DrawingLabels) {
                    ini.Set(SectionDrawingLabels, labelEntry.Key, labelEntry.Value ?? string.Empty);
                }
                ini.Set(SectionLaser, "Method", LaserMethod ?? "OneFolder");
                ini.SetBool(SectionLaser, "SuffixThickness", LaserSuffixThickness);
                ini.SetBool(SectionLaser, "SuffixQuantity", LaserSuffixQuantity);
                ini.SetBool(SectionLaser, "TextThickness", LaserTextThickness);
                ini.SetBool(SectionLaser, "TextQuantity", LaserTextQuantity);
                ini.SetBool(SectionLaser, "TextMaterial", LaserTextMaterial);
                ini.SetBool(SectionLaser, "TextScale", LaserTextScale);
                ini.SetBool(SectionLaser, "TextPartNumber", LaserTextPartNumber);
                ini.SetBool(SectionLaser, "BendLines", LaserBendLines);
                ini.SetBool(SectionLaser, "PackSkipStandard", PackSkipStandard);
                // A null TitleBlock is written as the serialization of a fresh empty one.
                ini.Set(SectionTitleBlock, "Fields", (TitleBlock ?? new TitleBlockInfo()).Serialize());
                ini.Set(SectionBom, "OutputFolder", BomOutputFolder ?? string.Empty);
                ini.Set(SectionBom, "FileName", BomFileName ?? string.Empty);
                ini.SetBool(SectionBom, "OpenAfterExport", BomOpenAfterExport);
                ini.SetBool(SectionBom, "ExcludePhantomAndReference", BomExcludePhantomAndReference);
                ini.SetBool(SectionBom, "IncludeSubAssemblies", BomIncludeSubAssemblies);
                ini.SetBool(SectionBom, "RequireAuthority", BomRequireAuthority);
                ini.SetBool(SectionBom, "RenderMissingThumbnails", BomRenderMissingThumbnails);
                ini.SetBool(SectionBom, "IncludeMass", BomIncludeMass);
                // Persisting the seeded flag keeps SeedMassColumns from adding the mass columns
                // again after the user has removed them.
                ini.SetBool(SectionBom, "MassColumnsSeeded", BomMassColumnsSeeded);
                ini.ClearSection(SectionBomColumns);
                for (int index = 0; index < BomColumns.Count; index++) {
                    ini.Set(SectionBomColumns, "Column" + (index + 1).ToString("00"), BomColumns[index].Serialize());
                }
                // The retired naming groups section is cleared on every save.
                ini.ClearSection(SectionNamingGroups);
                // Clearing this section also drops the ActiveProfileId key, which is why that key
                // is written again after the profiles.
                ini.ClearSection(SectionNamingProfiles);
                for (int index = 0; index < NamingProfiles.Count; index++) {
                    ini.Set(SectionNamingProfiles, "Profile" + (index + 1).ToString("00"),
                        NamingProfiles[index].Serialize());
                }
                ini.Set(SectionNamingProfiles, "ActiveProfileId", ActiveNamingProfileId ?? string.Empty);
                // Block files are stored as File01, File02 and so on, renumbered on each save like
                // the other lists.
                ini.ClearSection(SectionBlocks);
                for (int index = 0; index < BlockLibraryFiles.Count; index++) {
                    ini.Set(SectionBlocks, "File" + (index + 1).ToString("00"), BlockLibraryFiles[index]);
                }
                ini.SetBool(SectionBlockOptions, "BearingLibraryOffered", BearingLibraryOffered);

                ini.SetBool(SectionWorkspace, "IncludeSubfolders", WorkspaceIncludeSubfolders);
                ini.SetBool(SectionWorkspace, "CopyWholeTree", WorkspaceCopyWholeTree);
                ini.ClearSection(SectionWorkspaceFolders);
                for (int index = 0; index < WorkspaceFolders.Count; index++) {
                    ini.Set(SectionWorkspaceFolders, "Folder" + (index + 1).ToString("00"), WorkspaceFolders[index]);
                }

                // Only ids with an explicit setting are written. A page with no key in the file
                // reads as enabled on the next Load.
                ini.ClearSection(SectionPanels);
                foreach (KeyValuePair<string, bool> panel in _panelEnabled) {
                    ini.SetBool(SectionPanels, panel.Key, panel.Value);
                }

                // The file is written only here, after every value has been set. An exception in
                // any earlier step skips the write and goes to the catch.
                ini.Save();
                // A success clears both the public message and the reported one, so a later
                // failure with the same message is reported again.
                LastSaveError = null;
                _reportedSaveError = null;
                return true;
            }
            catch (Exception ex) {
                // LastSaveError records every failure, including those not raised through the
                // event.
                LastSaveError = ex.Message;
                // Example: two saves failing with "Access denied" raise SaveFailed once, and a
                // third with a different message raises it again. The same message also raises it
                // again after a successful save in between.
                if (!string.Equals(_reportedSaveError, ex.Message, StringComparison.Ordinal)) {
                    _reportedSaveError = ex.Message;
                    // Copying the delegate to a local before the null check means a handler
                    // removed on another thread between the check and the call cannot cause a null
                    // invocation.
                    EventHandler<SettingsSaveFailedEventArgs> handler = SaveFailed;
                    if (handler != null) {
                        try {
                            handler(this, new SettingsSaveFailedEventArgs(FilePath, ex));
                        }
                        catch (Exception) {
                            // A failing handler must not mask the save failure itself.
                        }
                    }
                }
                // Failure is reported only through the return value, LastSaveError and the event,
                // never by an exception escaping to the caller.
                return false;
            }
        }

        /// <summary>
        /// Returns a new array on each call, so every caller that adds the result to a list gets
        /// its own entries. The eight entries fall into three categories, and the material and mass
        /// entries are marked not editable. The first entry uses DefaultIsolateRuleProperty as both
        /// its name and its label.
        /// </summary>
        public static IEnumerable<PropertyDisplayEntry> CreateDefaultProperties() {
            return new[] {
                New("Design Tracking Properties", DefaultIsolateRuleProperty, DefaultIsolateRuleProperty,
                    "Identity", true),
                New("Design Tracking Properties", "Description", "Description", "Identity", true),
                New("Inventor Summary Information", "Title", "Title", "Identity", true),
                New("Design Tracking Properties", "Material", "Material", "Physical", false),
                New("Design Tracking Properties", "Mass", "Mass", "Physical", false),
                New("Design Tracking Properties", "Designer", "Designer", "People", true),
                New("Inventor Summary Information", "Author", "Author", "People", true),
                New("Design Tracking Properties", "Checked By", "Checked By", "People", true)
            };
        }

        /// <summary>
        /// Builds one display entry from positional values. Each default passes the same text for
        /// name and label, but the two are stored separately.
        /// </summary>
        private static PropertyDisplayEntry New(string set, string name, string label, string category, bool editable) {
            return new PropertyDisplayEntry {
                PropertySet = set,
                PropertyName = name,
                DisplayName = label,
                Category = category,
                Editable = editable
            };
        }

        /// <summary>
        /// Adds the mass columns to <see cref="BomColumns"/> once, skipping any field already
        /// present. Returns true when the seeded flag was set by this call.
        /// </summary>
        public bool SeedMassColumns() {
            // Once the flag is set, later calls add nothing and return false, even if the mass
            // columns have since been removed.
            if (BomMassColumnsSeeded) {
                return false;
            }

            // The flag is set before anything is added, so the call returns true even when every
            // mass column was already present and nothing was added.
            BomMassColumnsSeeded = true;
            BomColumn[] defaults = BomColumn.MassColumns();
            for (int i = 0; i < defaults.Length; i++) {
                BomColumn candidate = defaults[i];
                // A column counts as present when its Field matches ignoring case. Null entries in
                // BomColumns are skipped in this check.
                if (!BomColumns.Any(c => c != null && string.Equals(c.Field, candidate.Field, StringComparison.OrdinalIgnoreCase))) {
                    BomColumns.Add(candidate);
                }
            }
            // Load ORs this result into its upgrade flag, so a first-time seed leads to one
            // write-back that also stores the seeded flag.
            return true;
        }

        /// <summary>Deep copy for a dialog's working set.</summary>
        public ShellSettings Clone() {
            // Scalars are copied in the initializer. Lists and dictionaries are filled afterwards
            // into the empty collections the constructor created. FilePath is copied, so saving
            // the clone writes the same file. SaveFailed subscribers, LastSaveError and the
            // reported error are not carried over.
            ShellSettings clone = new ShellSettings {
                FilePath = FilePath,
                ShowThumbnail = ShowThumbnail,
                MultiSelect = MultiSelect,
                ThumbnailHeight = ThumbnailHeight,
                ShowSelectionModeButtons = ShowSelectionModeButtons,
                LastExpandedWidth = LastExpandedWidth,
                AutoSwitchPanels = AutoSwitchPanels,
                UiScalePercent = UiScalePercent,
                UiFontFamily = UiFontFamily,
                UiLanguage = UiLanguage,
                UiTheme = UiTheme,
                TooltipDelayMs = TooltipDelayMs,
                ScreenshotOutputFolder = ScreenshotOutputFolder,
                ScreenshotWidth = ScreenshotWidth,
                ScreenshotHeight = ScreenshotHeight,
                ScreenshotTransparent = ScreenshotTransparent,
                LogActivity = LogActivity,
                AutoSaveReminderOn = AutoSaveReminderOn,
                AutoSaveIntervalMinutes = AutoSaveIntervalMinutes,
                DashboardOn = DashboardOn,
                DashboardShowIdw = DashboardShowIdw,
                DashboardShowPdf = DashboardShowPdf,
                DashboardShowStep = DashboardShowStep,
                DashboardShowDxf = DashboardShowDxf,
                ReportLogoPath = ReportLogoPath,
                ReportOutputFolder = ReportOutputFolder,
                LicenceServerUrl = LicenceServerUrl,
                UpdateUrl = UpdateUrl,
                RenameDestinationFolder = RenameDestinationFolder,
                RenameCommonPartsFolder = RenameCommonPartsFolder,
                RenameDynamic = RenameDynamic,
                RenameDestinationChoice = RenameDestinationChoice,
                RenameAll = RenameAll,
                RenameCompanyCode = RenameCompanyCode,
                RenameProjectCode = RenameProjectCode,
                RenameMirrorFindSuffix = RenameMirrorFindSuffix,
                RenameUpdateMainAssembly = RenameUpdateMainAssembly,
                RenameMainAssemblyPath = RenameMainAssemblyPath,
                CopyImportedComponents = CopyImportedComponents,
                MirrorSuffix = MirrorSuffix,
                MachiningWastePercent = MachiningWastePercent,
                PlaceholderMaterials = PlaceholderMaterials,
                IsolateRuleProperty = IsolateRuleProperty,
                IsolateRuleMatch = IsolateRuleMatch,
                IsolateRuleValue = IsolateRuleValue,
                RenameProcessDrawing = RenameProcessDrawing,
                BomOutputFolder = BomOutputFolder,
                BomFileName = BomFileName,
                BomOpenAfterExport = BomOpenAfterExport,
                BomExcludePhantomAndReference = BomExcludePhantomAndReference,
                BomIncludeSubAssemblies = BomIncludeSubAssemblies,
                BomRequireAuthority = BomRequireAuthority,
                BomRenderMissingThumbnails = BomRenderMissingThumbnails,
                BomIncludeMass = BomIncludeMass,
                BomMassColumnsSeeded = BomMassColumnsSeeded
            };

            // Work profiles, naming profiles, BOM columns and the title block each go through
            // their own Clone, so the copy gets separate entries rather than this instance's
            // objects.
            clone.WorkProfiles.AddRange(WorkProfiles.Select(p => p.Clone()));
            clone.NamingProfiles.AddRange(NamingProfiles.Select(p => p.Clone()));
            clone.ActiveNamingProfileId = ActiveNamingProfileId;
            clone.BomColumns.AddRange(BomColumns.Select(c => c.Clone()));
            clone.TitleBlock = (TitleBlock ?? new TitleBlockInfo()).Clone();
            // Paths are strings, which are immutable, so adding the same references is enough for
            // an independent list.
            clone.BlockLibraryFiles.AddRange(BlockLibraryFiles);
            clone.BearingLibraryOffered = BearingLibraryOffered;
            clone.WorkspaceFolders.AddRange(WorkspaceFolders);
            clone.WorkspaceIncludeSubfolders = WorkspaceIncludeSubfolders;
            clone.WorkspaceCopyWholeTree = WorkspaceCopyWholeTree;
            foreach (KeyValuePair<string, bool> panel in _panelEnabled) {
                clone._panelEnabled[panel.Key] = panel.Value;
            }
            foreach (KeyValuePair<string, bool> category in _reportCategoryEnabled) {
                clone._reportCategoryEnabled[category.Key] = category.Value;
            }
            // Display entries are rebuilt field by field. Choices is assigned directly rather than
            // through a copy method.
            clone.DisplayProperties.AddRange(DisplayProperties.Select(p => new PropertyDisplayEntry {
                PropertySet = p.PropertySet, PropertyName = p.PropertyName,
                DisplayName = p.DisplayName, Category = p.Category, Editable = p.Editable,
                Choices = p.Choices
            }));
            // Drawing and laser fields go through the helper that CopyFrom also uses, so the two
            // stay in step when a drawing setting is added there.
            CopyDrawing(this, clone);
            return clone;
        }

        /// <summary>
        /// Copies every drawing and laser value, including the label map, from one instance to the
        /// other.
        /// </summary>
        private static void CopyDrawing(ShellSettings from, ShellSettings to) {
            to.DrawingTemplatePath = from.DrawingTemplatePath;
            to.DrawingStockWidthMm = from.DrawingStockWidthMm;
            to.DrawingStockHeightMm = from.DrawingStockHeightMm;
            to.DrawingAssemblyTemplatePath = from.DrawingAssemblyTemplatePath;
            to.DrawingLaserTemplatePath = from.DrawingLaserTemplatePath;
            to.DrawingPaperSize = from.DrawingPaperSize;
            to.DrawingPrecision = from.DrawingPrecision;
            to.DrawingHoleTableMinHoles = from.DrawingHoleTableMinHoles;
            to.DrawingDrawBoughtInParts = from.DrawingDrawBoughtInParts;
            to.BatchDrawingKinds = from.BatchDrawingKinds;
            to.BatchDrawingOverwrite = from.BatchDrawingOverwrite;
            to.DrawingLaserSheetSeparate = from.DrawingLaserSheetSeparate;
            // Clearing the target's labels first makes its map equal to the source's, which drops
            // keys present only in the target.
            to.DrawingLabels.Clear();
            foreach (KeyValuePair<string, string> labelEntry in from.DrawingLabels) {
                to.DrawingLabels[labelEntry.Key] = labelEntry.Value;
            }
            to.LaserMethod = from.LaserMethod;
            to.LaserSuffixThickness = from.LaserSuffixThickness;
            to.LaserSuffixQuantity = from.LaserSuffixQuantity;
            to.LaserTextThickness = from.LaserTextThickness;
            to.LaserTextQuantity = from.LaserTextQuantity;
            to.LaserTextMaterial = from.LaserTextMaterial;
            to.LaserTextScale = from.LaserTextScale;
            to.LaserTextPartNumber = from.LaserTextPartNumber;
            to.LaserBendLines = from.LaserBendLines;
            to.PackSkipStandard = from.PackSkipStandard;
        }

        /// <summary>Copies the settings from another instance.</summary>
        public void CopyFrom(ShellSettings other) {
            // A null source leaves every value unchanged.
            if (other == null) {
                return;
            }
            // Values are copied into this existing instance. Its FilePath, its collection objects
            // and its SaveFailed subscribers are kept, so references held by other code see the
            // new values.
            ShowThumbnail = other.ShowThumbnail;
            MultiSelect = other.MultiSelect;
            ThumbnailHeight = other.ThumbnailHeight;
            ShowSelectionModeButtons = other.ShowSelectionModeButtons;
            LastExpandedWidth = other.LastExpandedWidth;
            UiScalePercent = other.UiScalePercent;
            UiFontFamily = other.UiFontFamily;
            UiLanguage = other.UiLanguage;
            UiTheme = other.UiTheme;
            TooltipDelayMs = other.TooltipDelayMs;
            ScreenshotOutputFolder = other.ScreenshotOutputFolder;
            ScreenshotWidth = other.ScreenshotWidth;
            ScreenshotHeight = other.ScreenshotHeight;
            ScreenshotTransparent = other.ScreenshotTransparent;
            LogActivity = other.LogActivity;
            AutoSaveReminderOn = other.AutoSaveReminderOn;
            AutoSaveIntervalMinutes = other.AutoSaveIntervalMinutes;
            DashboardOn = other.DashboardOn;
            DashboardShowIdw = other.DashboardShowIdw;
            DashboardShowPdf = other.DashboardShowPdf;
            DashboardShowStep = other.DashboardShowStep;
            DashboardShowDxf = other.DashboardShowDxf;
            ReportLogoPath = other.ReportLogoPath;
            ReportOutputFolder = other.ReportOutputFolder;
            LicenceServerUrl = other.LicenceServerUrl;
            UpdateUrl = other.UpdateUrl;
            // Each collection is cleared and refilled rather than replaced, because the list
            // properties have private setters and callers may hold these objects.
            _reportCategoryEnabled.Clear();
            foreach (KeyValuePair<string, bool> category in other._reportCategoryEnabled) {
                _reportCategoryEnabled[category.Key] = category.Value;
            }
            // DisplayProperties, WorkProfiles and BomColumns receive the source's entries as they
            // are, without the per-entry Clone used for NamingProfiles and the title block. After
            // this call the two instances hold the same entry objects for those three lists.
            DisplayProperties.Clear();
            DisplayProperties.AddRange(other.DisplayProperties);
            WorkProfiles.Clear();
            WorkProfiles.AddRange(other.WorkProfiles);
            RenameDestinationFolder = other.RenameDestinationFolder;
            RenameCommonPartsFolder = other.RenameCommonPartsFolder;
            RenameDynamic = other.RenameDynamic;
            RenameCompanyCode = other.RenameCompanyCode;
            RenameProjectCode = other.RenameProjectCode;
            RenameMirrorFindSuffix = other.RenameMirrorFindSuffix;
            RenameUpdateMainAssembly = other.RenameUpdateMainAssembly;
            RenameMainAssemblyPath = other.RenameMainAssemblyPath;
            CopyImportedComponents = other.CopyImportedComponents;
            MirrorSuffix = other.MirrorSuffix;
            MachiningWastePercent = other.MachiningWastePercent;
            PlaceholderMaterials = other.PlaceholderMaterials;
            IsolateRuleProperty = other.IsolateRuleProperty;
            IsolateRuleMatch = other.IsolateRuleMatch;
            IsolateRuleValue = other.IsolateRuleValue;
            RenameProcessDrawing = other.RenameProcessDrawing;
            RenameDestinationChoice = other.RenameDestinationChoice;
            RenameAll = other.RenameAll;
            BomOutputFolder = other.BomOutputFolder;
            BomFileName = other.BomFileName;
            BomOpenAfterExport = other.BomOpenAfterExport;
            BomExcludePhantomAndReference = other.BomExcludePhantomAndReference;
            BomIncludeSubAssemblies = other.BomIncludeSubAssemblies;
            BomRequireAuthority = other.BomRequireAuthority;
            BomRenderMissingThumbnails = other.BomRenderMissingThumbnails;
            BomIncludeMass = other.BomIncludeMass;
            BomMassColumnsSeeded = other.BomMassColumnsSeeded;
            BomColumns.Clear();
            BomColumns.AddRange(other.BomColumns);
            // A null title block on the source becomes a fresh empty one here, matching what Save
            // and Clone do.
            TitleBlock = (other.TitleBlock ?? new TitleBlockInfo()).Clone();
            NamingProfiles.Clear();
            NamingProfiles.AddRange(other.NamingProfiles.Select(p => p.Clone()));
            ActiveNamingProfileId = other.ActiveNamingProfileId;
            BlockLibraryFiles.Clear();
            BlockLibraryFiles.AddRange(other.BlockLibraryFiles);
            BearingLibraryOffered = other.BearingLibraryOffered;
            WorkspaceFolders.Clear();
            WorkspaceFolders.AddRange(other.WorkspaceFolders);
            WorkspaceIncludeSubfolders = other.WorkspaceIncludeSubfolders;
            WorkspaceCopyWholeTree = other.WorkspaceCopyWholeTree;
            // Panel flags are replaced wholesale, so ids set only on this instance are dropped.
            _panelEnabled.Clear();
            foreach (KeyValuePair<string, bool> panel in other._panelEnabled) {
                _panelEnabled[panel.Key] = panel.Value;
            }
            AutoSwitchPanels = other.AutoSwitchPanels;
            // Drawing and laser values are copied last through the shared helper, which also
            // replaces the label map.
            CopyDrawing(other, this);
        }
    }
}
