// Stand-in for Autodesk Inventor's API: the add-ins Inventor ships that the add-in drives: the file translators
// (STEP, IGES, SAT, STL, PDF, DWG, DXF) and the 3D PDF publisher. A translator writes a small file of its kind,
// made from the source document (see Exporters.cs); nothing is rendered or tessellated.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Inventor
{
    public enum IOMechanismEnum
    {
        kFileBrowseIOMechanism
    }

    /// <summary>The add-ins Inventor has, found by client id.</summary>
    public partial class ApplicationAddIns
    {
        private readonly List<ApplicationAddIn> _addIns = new List<ApplicationAddIn>();

        internal ApplicationAddIns(Application application)
        {
            _addIns.Add(new TranslatorAddIn("{90AF7F40-0C01-11D5-8E83-0010B541CD80}", "Translator: STEP", TranslatorKind.Step));
            _addIns.Add(new TranslatorAddIn("{90AF7F44-0C01-11D5-8E83-0010B541CD80}", "Translator: IGES", TranslatorKind.Iges));
            _addIns.Add(new TranslatorAddIn("{89162634-02B6-11D5-8E80-0010B541CD80}", "Translator: SAT", TranslatorKind.Sat));
            _addIns.Add(new TranslatorAddIn("{533E9A98-FC3B-11D4-8E7E-0010B541CD80}", "Translator: STL", TranslatorKind.Stl));
            _addIns.Add(new TranslatorAddIn("{0AC6FD96-2F4D-42CE-8BE0-8AEA580399E4}", "Translator: PDF", TranslatorKind.Pdf));
            _addIns.Add(new TranslatorAddIn("{C24E3AC2-122E-11D5-8E91-0010B541CD80}", "Translator: DWG", TranslatorKind.Dwg));
            _addIns.Add(new TranslatorAddIn("{C24E3AC4-122E-11D5-8E91-0010B541CD80}", "Translator: DXF", TranslatorKind.Dxf));
            _addIns.Add(new ApplicationAddIn("{3EE52B28-D6E0-4EA4-8AA6-C2A266DEBB88}", "Anark Publish 3D PDF", false, new Publisher3dPdf()));
        }

        /// <summary>The add-in with that client id; throws when Inventor has none.</summary>
        public ApplicationAddIn get_ItemById(string ClientId)
        {
            ApplicationAddIn addIn = _addIns.Find(a => string.Equals(a.ClientId, (ClientId ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
            if (addIn == null)
            {
                throw new ArgumentException("No add-in with the client id " + ClientId + ".", "ClientId");
            }
            return addIn;
        }
    }

    /// <summary>An add-in: loaded (Activated) or not, and the object it offers other programs.</summary>
    public partial class ApplicationAddIn
    {
        private readonly object _automation;

        internal ApplicationAddIn(string clientId, string displayName, bool activated, object automation)
        {
            ClientId = clientId;
            DisplayName = displayName;
            Activated = activated;
            _automation = automation;
        }

        public string ClientId { get; }

        public string DisplayName { get; }

        public bool Activated { get; private set; }

        public void Activate()
        {
            Activated = true;
        }

        /// <summary>What the add-in offers other programs; null while it is not activated.</summary>
        public object Automation
        {
            get { return Activated ? _automation : null; }
        }
    }

    internal enum TranslatorKind
    {
        Step,
        Iges,
        Sat,
        Stl,
        Pdf,
        Dwg,
        Dxf
    }

    /// <summary>A file translator: SaveCopyAs writes the source document as a file of its kind.</summary>
    public partial class TranslatorAddIn : ApplicationAddIn
    {
        internal TranslatorAddIn(string clientId, string displayName, TranslatorKind kind)
            : base(clientId, displayName, true, null)
        {
            Kind = kind;
        }

        internal TranslatorKind Kind { get; }

        public bool SupportsSaveCopyAs
        {
            get { return true; }
        }

        /// <summary>Whether the translator takes options; the stand-in adds none of its own to the map.</summary>
        public bool get_HasSaveCopyAsOptions(object SourceObject, TranslationContext Context, NameValueMap Options)
        {
            return true;
        }

        /// <summary>
        /// Writes the document to TargetData.FileName: a STEP, IGES, SAT or STL file of a part's or an assembly's
        /// solids (their boxes), a PDF of a drawing's sheets (Sheet_Range with Custom_Begin_Sheet and
        /// Custom_End_Sheet pick some) or of a model, a DXF or DWG of a drawing's views and notes or of a part's
        /// outline (its flat pattern when it has one).
        /// </summary>
        public void SaveCopyAs(object SourceObject, TranslationContext Context, NameValueMap Options, DataMedium TargetData)
        {
            var document = SourceObject as Document;
            if (document == null)
            {
                throw new ArgumentException("The translator takes a document.", "SourceObject");
            }
            if (TargetData == null || string.IsNullOrWhiteSpace(TargetData.FileName))
            {
                throw new ArgumentException("No target file name given.", "TargetData");
            }
            string path = System.IO.Path.GetFullPath(TargetData.FileName);
            string folder = System.IO.Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder) && !System.IO.Directory.Exists(folder))
            {
                throw new System.IO.DirectoryNotFoundException("The folder does not exist: " + folder);
            }

            var drawing = document as DrawingDocument;
            switch (Kind)
            {
                case TranslatorKind.Pdf:
                    if (drawing != null)
                    {
                        int first, last;
                        SheetRange(drawing, Options, out first, out last);
                        Exporters.WriteDrawingPdf(path, drawing, first, last);
                    }
                    else
                    {
                        Exporters.WriteModelPdf(path, document);
                    }
                    return;
                case TranslatorKind.Dxf:
                case TranslatorKind.Dwg:
                    Exporters.WriteDxf(path, drawing != null ? Exporters.FromSheets(drawing) : Exporters.FromModel(document), Kind == TranslatorKind.Dwg);
                    return;
            }

            if (drawing != null)
            {
                throw new ArgumentException("A " + Kind.ToString().ToUpperInvariant() + " file is made from a part or an assembly, not a drawing.", "SourceObject");
            }
            switch (Kind)
            {
                case TranslatorKind.Step: Exporters.WriteStep(path, document); break;
                case TranslatorKind.Iges: Exporters.WriteIges(path, document); break;
                case TranslatorKind.Sat: Exporters.WriteSat(path, document); break;
                case TranslatorKind.Stl: Exporters.WriteStl(path, document); break;
            }
        }

        private static void SheetRange(DrawingDocument drawing, NameValueMap options, out int first, out int last)
        {
            first = 1;
            last = drawing.Sheets.Count;
            if (options == null || !options.Has("Sheet_Range"))
            {
                return;
            }
            object range = options.get_Value("Sheet_Range");
            if (!(range is PrintRangeEnum) || (PrintRangeEnum)range != PrintRangeEnum.kPrintSheetRange)
            {
                return;
            }
            if (options.Has("Custom_Begin_Sheet"))
            {
                first = Math.Max(1, Convert.ToInt32(options.get_Value("Custom_Begin_Sheet"), CultureInfo.InvariantCulture));
            }
            if (options.Has("Custom_End_Sheet"))
            {
                last = Math.Min(drawing.Sheets.Count, Convert.ToInt32(options.get_Value("Custom_End_Sheet"), CultureInfo.InvariantCulture));
            }
            if (first > last)
            {
                throw new ArgumentException("The sheet range " + first + "-" + last + " holds no sheet.");
            }
        }
    }

    /// <summary>How a translator is driven.</summary>
    public partial class TranslationContext
    {
        internal TranslationContext() { }

        public IOMechanismEnum Type { get; set; }
    }

    /// <summary>Where a translator writes: a file name.</summary>
    public partial class DataMedium
    {
        internal DataMedium() { }

        public string FileName { get; set; }
    }

    /// <summary>What the 3D PDF add-in offers: Publish(document, options) with FileOutputLocation.</summary>
    internal sealed partial class Publisher3dPdf
    {
        public void Publish(object Document, NameValueMap Options)
        {
            var document = Document as Document;
            if (document == null)
            {
                throw new ArgumentException("Publish takes a part or an assembly.", "Document");
            }
            if (Options == null || !Options.Has("FileOutputLocation"))
            {
                throw new ArgumentException("The options name no FileOutputLocation.", "Options");
            }
            string path = System.IO.Path.GetFullPath(Convert.ToString(Options.get_Value("FileOutputLocation"), CultureInfo.InvariantCulture));
            Exporters.WriteModelPdf(path, document);
        }
    }
}
