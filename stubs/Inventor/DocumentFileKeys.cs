// Stand-in for Autodesk Inventor's API: what each key of a document file means (see DocumentFile.cs for the
// format): reading the keys into a document, and the keys a document writes back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Inventor
{
    internal sealed partial class DocumentFile
    {
        /// <summary>The ids of one kind of group (occ.&lt;id&gt;.*) in file order, with their attributes.</summary>
        private sealed partial class Groups
        {
            private readonly List<string> _ids = new List<string>();
            private readonly Dictionary<string, Dictionary<string, string>> _values = new Dictionary<string, Dictionary<string, string>>();

            internal void Put(string id, string attribute, string value)
            {
                Dictionary<string, string> values;
                if (!_values.TryGetValue(id, out values))
                {
                    values = new Dictionary<string, string>(StringComparer.Ordinal);
                    _values.Add(id, values);
                    _ids.Add(id);
                }
                values[attribute] = value;
            }

            internal IEnumerable<KeyValuePair<string, Dictionary<string, string>>> All()
            {
                foreach (string id in _ids)
                {
                    yield return new KeyValuePair<string, Dictionary<string, string>>(id, _values[id]);
                }
            }
        }

        /// <summary>Reads the keys of a file into a document.</summary>
        private sealed partial class Reader
        {
            private static readonly string[] OccurrenceKeys = { "file", "name", "transform", "visible", "suppressed", "grounded", "bom", "dof" };
            private static readonly string[] DerivedKeys = { "file", "mirror", "solids", "params" };
            private static readonly string[] SheetKeys = { "name", "size", "attributes" };
            private static readonly string[] ViewKeys =
            {
                "sheet", "file", "name", "position", "scale", "size", "flat", "kind", "orientation", "parent", "rotation", "style",
                "label", "cut", "origin", "originoffset", "hidden"
            };
            private static readonly string[] NoteKeys = { "sheet", "text", "position", "kind", "value", "attached", "attached2" };
            private static readonly string[] DimensionKeys =
            {
                "sheet", "text", "attached", "type", "value", "position", "formatted", "precision", "arrows", "tolerance",
                "intent1", "intent2", "set", "running"
            };
            private static readonly string[] SolidKeys = { "range.min", "range.max", "volume", "area", "mass", "center", "bodies", "faces", "edges" };

            private readonly Document _document;
            private readonly string _path;
            private readonly ComponentDefinition _definition;
            private readonly PartComponentDefinition _part;
            private readonly SheetMetalComponentDefinition _sheetMetal;
            private readonly AssemblyComponentDefinition _assembly;
            private readonly DrawingDocument _drawing;

            private readonly Dictionary<string, string> _solid = new Dictionary<string, string>(StringComparer.Ordinal);
            private readonly Groups _occurrences = new Groups();
            private readonly Groups _derived = new Groups();
            private readonly Groups _sheets = new Groups();
            private readonly Groups _views = new Groups();
            private readonly Groups _notes = new Groups();
            private readonly Groups _dimensions = new Groups();
            private readonly Dictionary<string, string[]> _planes = new Dictionary<string, string[]>(StringComparer.Ordinal);
            private readonly Dictionary<string, string[]> _axes = new Dictionary<string, string[]>(StringComparer.Ordinal);
            private string _flatWidth;
            private string _flatLength;
            private string _activeRepresentation;

            internal Reader(DocumentFile file, Document document, string path)
            {
                _document = document;
                _path = path;
                _definition = ComponentDefinition.Of(document);
                _part = _definition as PartComponentDefinition;
                _sheetMetal = _definition as SheetMetalComponentDefinition;
                _assembly = _definition as AssemblyComponentDefinition;
                _drawing = document as DrawingDocument;
            }

            /// <summary>Reads one key; false for a key the stand-in does not read (it is kept as it is).</summary>
            internal bool Take(string key, string value)
            {
                string rest;
                if (key == "kind")
                {
                    return true;
                }
                if (After(key, "prop.", out rest))
                {
                    int dot = rest.IndexOf('.');
                    if (dot <= 0 || dot >= rest.Length - 1)
                    {
                        return false;
                    }
                    _document.PropertySets.FindOrAdd(rest.Substring(0, dot)).FindOrAdd(rest.Substring(dot + 1)).Value = value;
                    return true;
                }
                if (After(key, "ref.", out rest) && Word(rest))
                {
                    string written = value.Trim();
                    _document.ImportedFiles.Add(new FileLink(_document, written, Resolve(_path, written)) { Id = rest });
                    return true;
                }
                if (After(key, "interest.", out rest) && Word(rest))
                {
                    string[] parts = value.Split('|');
                    _document.DocumentInterests.Items.Add(new DocumentInterest(rest, parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : string.Empty));
                    return true;
                }
                if (_definition != null && TakeDefinition(key, value))
                {
                    return true;
                }
                if (_part != null && TakePart(key, value))
                {
                    return true;
                }
                if (_assembly != null && TakeAssembly(key, value))
                {
                    return true;
                }
                return _drawing != null && TakeDrawing(key, value);
            }

            private bool TakeDefinition(string key, string value)
            {
                string rest;
                if (After(key, "param.", out rest) && ExpressionParser.IsName(rest))
                {
                    string[] parts = value.Split('|');
                    string expression = parts[0].Trim();
                    string unit = parts.Length > 1 && parts[1].Trim().Length > 0 ? parts[1].Trim() : "mm";
                    string kind = parts.Length > 2 ? parts[2].Trim().ToLowerInvariant() : "user";
                    if (_sheetMetal != null && rest == "Thickness")
                    {
                        _sheetMetal.Thickness.SetExpression(expression);
                        return true;
                    }
                    if (_definition.Parameters.Find(rest) != null)
                    {
                        throw Bad(key, value, "a parameter of that name is listed already");
                    }
                    ParameterTypeEnum type = kind == "model" ? ParameterTypeEnum.kModelParameter
                        : kind == "reference" ? ParameterTypeEnum.kReferenceParameter
                        : kind == "user" ? ParameterTypeEnum.kUserParameter
                        : throw Bad(key, value, "the kind is model, user or reference");
                    _definition.Parameters.Load(type, rest, expression, unit);
                    return true;
                }
                if (After(key, "feature.", out rest) && Word(rest))
                {
                    _definition.Features.Items.Add(FeatureKinds.Make(_definition.Features, rest, value));
                    return true;
                }
                if (After(key, "curve.", out rest) && Word(rest))
                {
                    _definition.Curves.Add(Curve(key, rest, value));
                    return true;
                }
                if (key == "bom")
                {
                    _definition.LoadBom(Bom(key, value));
                    return true;
                }
                if (After(key, "workplane.", out rest))
                {
                    return Work(_planes, key, rest, value);
                }
                if (After(key, "workaxis.", out rest))
                {
                    return Work(_axes, key, rest, value);
                }
                return false;
            }

            private bool Work(Dictionary<string, string[]> into, string key, string rest, string value)
            {
                int which = rest.EndsWith(".size", StringComparison.Ordinal) ? 1 : rest.EndsWith(".autoresize", StringComparison.Ordinal) ? 2 : 0;
                string name = which == 1 ? rest.Substring(0, rest.Length - 5) : which == 2 ? rest.Substring(0, rest.Length - 11) : rest;
                if (name.Length == 0 || name.Contains("."))
                {
                    return false;
                }
                string[] entry;
                if (!into.TryGetValue(name, out entry))
                {
                    entry = new string[3];
                    into.Add(name, entry);
                }
                entry[which] = value;
                return true;
            }

            private bool TakePart(string key, string value)
            {
                string rest;
                if (Array.IndexOf(SolidKeys, key) >= 0)
                {
                    _solid[key] = value;
                    return true;
                }
                switch (key)
                {
                    case "material":
                        _part.MaterialName = value.Trim();
                        return true;
                    case "material.density":
                        _part.MaterialDensity = Numbers(key, value, 1)[0];
                        return true;
                    case "contentmember":
                        _part.IsContentMember = Bool(key, value);
                        return true;
                }
                if (After(key, "sketch.", out rest) && Word(rest))
                {
                    _part.Sketches.Items.Add(new PlanarSketch(_part.Sketches, rest, value.Trim()));
                    return true;
                }
                if (After(key, "sketch3d.", out rest) && Word(rest))
                {
                    _part.Sketches3D.Items.Add(new Sketch3D(_part.Sketches3D, rest, value.Trim()));
                    return true;
                }
                if (After(key, "derived.", out rest))
                {
                    return Group(_derived, rest, value, DerivedKeys);
                }
                if (After(key, "block.", out rest))
                {
                    int dot = rest.LastIndexOf('.');
                    if (dot <= 0 || dot == rest.Length - 1)
                    {
                        return false;
                    }
                    BlockItem item = Block(key, value);
                    item.Id = rest.Substring(dot + 1);
                    _part.SketchBlockDefinitions.FindOrAdd(rest.Substring(0, dot)).Items.Add(item);
                    return true;
                }
                if (_sheetMetal != null)
                {
                    switch (key)
                    {
                        case "sheetmetal.thickness":
                            _sheetMetal.Thickness.SetExpression(value.Trim());
                            return true;
                        case "sheetmetal.style":
                            string[] parts = value.Split('|');
                            _sheetMetal.StyleName = parts[0].Trim().Length == 0 ? "Default" : parts[0].Trim();
                            _sheetMetal.StyleThickness = parts.Length > 1 && parts[1].Trim().Length > 0 ? parts[1].Trim() : null;
                            return true;
                        case "sheetmetal.usestylethickness":
                            _sheetMetal.LoadUseStyleThickness(Bool(key, value));
                            return true;
                        case "flat.width":
                            _flatWidth = value;
                            return true;
                        case "flat.length":
                            _flatLength = value;
                            return true;
                    }
                    if (After(key, "flat.curve.", out rest) && Word(rest))
                    {
                        _flatCurves.Add(Curve(key, rest, value));
                        return true;
                    }
                }
                return false;
            }

            private bool TakeAssembly(string key, string value)
            {
                string rest;
                if (After(key, "occ.", out rest))
                {
                    return Group(_occurrences, rest, value, OccurrenceKeys);
                }
                if (After(key, "constraint.", out rest) && Word(rest))
                {
                    string[] parts = value.Split('|');
                    string kind = parts[0].Trim().ToLowerInvariant();
                    if (parts.Length < 3 || (kind != "flush" && kind != "mate"))
                    {
                        throw Bad(key, value, "expected flush|mate, two entities and an optional offset");
                    }
                    double offset = parts.Length > 3 && parts[3].Trim().Length > 0 ? Numbers(key, parts[3], 1)[0] / 10 : 0;
                    _assembly.Constraints.Load(rest, kind, parts[1].Trim(), parts[2].Trim(), offset, null);
                    return true;
                }
                if (key == "posrep.active")
                {
                    _activeRepresentation = value.Trim();
                    return true;
                }
                if (After(key, "posrep.", out rest) && Word(rest))
                {
                    RepresentationsManager manager = _assembly.RepresentationsManager;
                    manager.PositionalRepresentations.Add(manager, rest, value.Trim(), false);
                    return true;
                }
                if (After(key, "interference.", out rest) && Word(rest))
                {
                    string[] parts = value.Split('|');
                    if (parts.Length < 2)
                    {
                        throw Bad(key, value, "expected <occurrence>|<occurrence>|<volume>");
                    }
                    _assembly.Interferences.Add(new InterferenceEntry
                    {
                        Id = rest,
                        One = parts[0].Trim(),
                        Two = parts[1].Trim(),
                        VolumeCm3 = parts.Length > 2 && parts[2].Trim().Length > 0 ? Numbers(key, parts[2], 1)[0] / 1000 : 0
                    });
                    return true;
                }
                return false;
            }

            private bool TakeDrawing(string key, string value)
            {
                string rest;
                if (TakeDrawingParts(key, value))
                {
                    return true;
                }
                if (After(key, "sheet.", out rest))
                {
                    return Group(_sheets, rest, value, SheetKeys);
                }
                if (After(key, "sheetformat.", out rest) && Word(rest))
                {
                    string[] parts = value.Split('|');
                    DrawingSheetSizeEnum size;
                    double width, height;
                    SheetSize(key, parts.Length > 1 ? parts[1] : "A3", out size, out width, out height);
                    _drawing.SheetFormats.Items.Add(new SheetFormat(rest, parts[0].Trim(), size, width, height));
                    return true;
                }
                if (After(key, "view.", out rest))
                {
                    return Group(_views, rest, value, ViewKeys);
                }
                if (After(key, "note.", out rest))
                {
                    return Group(_notes, rest, value, NoteKeys);
                }
                if (After(key, "dim.", out rest))
                {
                    return Group(_dimensions, rest, value, DimensionKeys);
                }
                if (key == "dimstyle.precision")
                {
                    _drawing.LinearPrecisionPlaces = (int)Numbers(key, value, 1)[0];
                    return true;
                }
                return false;
            }

            /// <summary>Builds what needed every key first: solid, occurrences, derived components, sheets and views.</summary>
            internal void Finish()
            {
                if (_definition != null)
                {
                    FinishWorkFeatures();
                }
                if (_part != null)
                {
                    FinishPart();
                }
                if (_assembly != null)
                {
                    FinishAssembly();
                }
                if (_drawing != null)
                {
                    FinishDrawing();
                }
            }

            private void FinishWorkFeatures()
            {
                foreach (KeyValuePair<string, string[]> plane in _planes)
                {
                    WorkPlane existing = _definition.WorkPlanes.Find(plane.Key);
                    if (existing == null)
                    {
                        if (plane.Value[0] == null)
                        {
                            throw Bad("workplane." + plane.Key, string.Empty, "the plane needs workplane." + plane.Key + "=<normal>|<point>");
                        }
                        double[][] placing = Placing("workplane." + plane.Key, plane.Value[0]);
                        existing = new WorkPlane(_definition, plane.Key, placing[0], placing[1], false);
                        _definition.WorkPlanes.Items.Add(existing);
                    }
                    bool autoResize = plane.Value[2] == null || Bool("workplane." + plane.Key + ".autoresize", plane.Value[2]);
                    if (plane.Value[1] != null)
                    {
                        double[] size = Cm(Numbers("workplane." + plane.Key + ".size", plane.Value[1], 6));
                        existing.LoadSize(new[] { size[0], size[1], size[2] }, new[] { size[3], size[4], size[5] }, autoResize);
                    }
                    else
                    {
                        existing.LoadAutoResize(autoResize);
                    }
                }
                foreach (KeyValuePair<string, string[]> axis in _axes)
                {
                    WorkAxis existing = _definition.WorkAxes.Find(axis.Key);
                    if (existing == null)
                    {
                        if (axis.Value[0] == null)
                        {
                            throw Bad("workaxis." + axis.Key, string.Empty, "the axis needs workaxis." + axis.Key + "=<direction>|<point>");
                        }
                        double[][] placing = Placing("workaxis." + axis.Key, axis.Value[0]);
                        existing = new WorkAxis(_definition, axis.Key, placing[0], placing[1], false);
                        _definition.WorkAxes.Items.Add(existing);
                    }
                    bool autoResize = axis.Value[2] == null || Bool("workaxis." + axis.Key + ".autoresize", axis.Value[2]);
                    if (axis.Value[1] != null)
                    {
                        double[] size = Cm(Numbers("workaxis." + axis.Key + ".size", axis.Value[1], 6));
                        existing.LoadSize(new[] { size[0], size[1], size[2] }, new[] { size[3], size[4], size[5] }, autoResize);
                    }
                    else
                    {
                        existing.LoadAutoResize(autoResize);
                    }
                }
            }

            private void FinishPart()
            {
                if (_solid.Count > 0)
                {
                    var solid = new SolidData();
                    string text;
                    bool hasMin = _solid.TryGetValue("range.min", out text);
                    if (hasMin != _solid.ContainsKey("range.max"))
                    {
                        throw Bad(hasMin ? "range.min" : "range.max", string.Empty, "range.min and range.max go together");
                    }
                    if (hasMin)
                    {
                        solid.Min = Cm(Numbers("range.min", text, 3));
                        solid.Max = Cm(Numbers("range.max", _solid["range.max"], 3));
                    }
                    if (_solid.TryGetValue("volume", out text)) solid.VolumeCm3 = Numbers("volume", text, 1)[0] / 1000;
                    if (_solid.TryGetValue("area", out text)) solid.AreaCm2 = Numbers("area", text, 1)[0] / 100;
                    if (_solid.TryGetValue("mass", out text)) solid.MassKg = Numbers("mass", text, 1)[0];
                    if (_solid.TryGetValue("center", out text)) solid.Centre = Cm(Numbers("center", text, 3));
                    if (_solid.TryGetValue("bodies", out text)) solid.Bodies = (int)Numbers("bodies", text, 1)[0];
                    if (_solid.TryGetValue("faces", out text)) solid.Faces = (int)Numbers("faces", text, 1)[0];
                    if (_solid.TryGetValue("edges", out text)) solid.Edges = (int)Numbers("edges", text, 1)[0];
                    _part.OwnSolid = solid;
                }

                if (_sheetMetal != null && (_flatWidth != null || _flatLength != null))
                {
                    if (_flatWidth == null || _flatLength == null)
                    {
                        throw Bad(_flatWidth == null ? "flat.length" : "flat.width", string.Empty, "flat.width and flat.length go together");
                    }
                    _sheetMetal.Flat = new FlatPattern(_sheetMetal, Numbers("flat.width", _flatWidth, 1)[0] / 10, Numbers("flat.length", _flatLength, 1)[0] / 10)
                    {
                        Curves = _flatCurves
                    };
                }
                else if (_flatCurves.Count > 0)
                {
                    throw Bad("flat.curve." + _flatCurves[0].Id, _flatCurves[0].Text, "flat pattern curves need flat.width and flat.length");
                }

                foreach (KeyValuePair<string, Dictionary<string, string>> group in _derived.All())
                {
                    string written;
                    if (!group.Value.TryGetValue("file", out written) || written.Trim().Length == 0)
                    {
                        throw Bad("derived." + group.Key + ".file", string.Empty, "a derived component names its file");
                    }
                    written = written.Trim();
                    var link = new FileLink(_document, written, Resolve(_path, written));
                    if (string.Equals(System.IO.Path.GetExtension(written), ".iam", StringComparison.OrdinalIgnoreCase))
                    {
                        _part.ReferenceComponents.DerivedAssemblyComponents.Load(new DerivedAssemblyComponent(_part.ReferenceComponents, group.Key, link));
                        continue;
                    }
                    var state = new DerivedState { Solids = true };
                    string text;
                    if (group.Value.TryGetValue("solids", out text))
                    {
                        state.Solids = Bool("derived." + group.Key + ".solids", text);
                    }
                    if (group.Value.TryGetValue("mirror", out text) && text.Trim().Length > 0)
                    {
                        switch (text.Trim().ToUpperInvariant())
                        {
                            case "XY": state.MirrorPlane = DerivedPartMirrorPlaneEnum.kDerivedPartMirrorPlaneXY; break;
                            case "XZ": state.MirrorPlane = DerivedPartMirrorPlaneEnum.kDerivedPartMirrorPlaneXZ; break;
                            case "YZ": state.MirrorPlane = DerivedPartMirrorPlaneEnum.kDerivedPartMirrorPlaneYZ; break;
                            default: throw Bad("derived." + group.Key + ".mirror", text, "the plane is XY, XZ or YZ");
                        }
                    }
                    if (group.Value.TryGetValue("params", out text))
                    {
                        foreach (string name in text.Split(','))
                        {
                            if (name.Trim().Length > 0)
                            {
                                state.Parameters.Add(name.Trim());
                            }
                        }
                    }
                    _part.ReferenceComponents.DerivedPartComponents.Load(new DerivedPartComponent(_part.ReferenceComponents, group.Key, link, state));
                }
            }

            private void FinishAssembly()
            {
                var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                foreach (KeyValuePair<string, Dictionary<string, string>> group in _occurrences.All())
                {
                    string id = group.Key;
                    Dictionary<string, string> values = group.Value;
                    string placed;
                    if (!values.TryGetValue("file", out placed) || placed.Trim().Length == 0)
                    {
                        throw new InvalidDataException(_path + ": occurrence '" + id + "' has no occ." + id + ".file line.");
                    }
                    placed = placed.Trim();
                    string stem = System.IO.Path.GetFileNameWithoutExtension(placed);
                    int count;
                    counts[stem] = count = (counts.TryGetValue(stem, out count) ? count : 0) + 1;
                    string name;
                    if (!values.TryGetValue("name", out name) || name.Trim().Length == 0)
                    {
                        name = stem + ":" + count.ToString(Invariant);
                    }
                    var occurrence = new ComponentOccurrence(_assembly, id, new FileLink(_document, placed, Resolve(_path, placed)), name.Trim());

                    string text;
                    if (values.TryGetValue("transform", out text))
                    {
                        occurrence.SetTransform(Transform("occ." + id + ".transform", text));
                    }
                    bool visible = !values.TryGetValue("visible", out text) || Bool("occ." + id + ".visible", text);
                    bool suppressed = values.TryGetValue("suppressed", out text) && Bool("occ." + id + ".suppressed", text);
                    bool grounded = values.TryGetValue("grounded", out text) && Bool("occ." + id + ".grounded", text);
                    BOMStructureEnum bom = values.TryGetValue("bom", out text) ? Bom("occ." + id + ".bom", text) : BOMStructureEnum.kDefaultBOMStructure;
                    occurrence.SetFlags(visible, suppressed, grounded, bom);
                    if (values.TryGetValue("dof", out text))
                    {
                        double[] dof = Numbers("occ." + id + ".dof", text, 2);
                        occurrence.Freedom = new[] { (int)dof[0], (int)dof[1] };
                    }
                    _assembly.Occurrences.Load(occurrence);
                }

                if (_activeRepresentation != null)
                {
                    RepresentationsManager manager = _assembly.RepresentationsManager;
                    PositionalRepresentation active = manager.PositionalRepresentations.Find(_activeRepresentation);
                    if (active == null)
                    {
                        throw Bad("posrep.active", _activeRepresentation, "no positional representation of that name");
                    }
                    manager.SetActive(active, true);
                }
            }

            private void FinishDrawing()
            {
                foreach (KeyValuePair<string, Dictionary<string, string>> group in _sheets.All())
                {
                    string name;
                    group.Value.TryGetValue("name", out name);
                    Sheet sheet = _drawing.Sheets.Load(group.Key, string.IsNullOrWhiteSpace(name) ? "Sheet" : name);
                    string size;
                    if (group.Value.TryGetValue("size", out size))
                    {
                        DrawingSheetSizeEnum kind;
                        double width, height;
                        SheetSize("sheet." + group.Key + ".size", size, out kind, out width, out height);
                        sheet.LoadSize(kind, width, height);
                    }
                    string attributes;
                    if (group.Value.TryGetValue("attributes", out attributes))
                    {
                        foreach (string attribute in attributes.Split(','))
                        {
                            if (attribute.Trim().Length > 0)
                            {
                                sheet.AttributeSets.Items.Add(new AttributeSet(attribute.Trim()));
                            }
                        }
                    }
                }
                if (_drawing.Sheets.Count == 0)
                {
                    _drawing.Sheets.Load("1", "Sheet");
                }

                foreach (KeyValuePair<string, Dictionary<string, string>> group in _views.All())
                {
                    string prefix = "view." + group.Key + ".";
                    Dictionary<string, string> values = group.Value;
                    Sheet sheet = SheetOf(prefix + "sheet", values);
                    string written;
                    if (!values.TryGetValue("file", out written) || written.Trim().Length == 0)
                    {
                        throw Bad(prefix + "file", string.Empty, "a view names the model it shows");
                    }
                    written = written.Trim();
                    string name;
                    if (!values.TryGetValue("name", out name) || name.Trim().Length == 0)
                    {
                        name = "VIEW" + group.Key;
                    }
                    DrawingView view = NewView(sheet, group.Key, new FileLink(_document, written, Resolve(_path, written)), name.Trim(), values);
                    string text;
                    double[] position = values.TryGetValue("position", out text) ? Cm(Numbers(prefix + "position", text, 2)) : new double[2];
                    double scale = values.TryGetValue("scale", out text) ? Numbers(prefix + "scale", text, 1)[0] : 1;
                    if (scale <= 0)
                    {
                        throw Bad(prefix + "scale", text, "the scale is positive");
                    }
                    view.LoadPlacement(position[0], position[1], scale);
                    if (values.TryGetValue("size", out text))
                    {
                        view.FixedSize = Cm(Numbers(prefix + "size", text, 2));
                    }
                    if (values.TryGetValue("flat", out text))
                    {
                        view.IsFlatPatternView = Bool(prefix + "flat", text);
                    }
                    sheet.DrawingViews.Items.Add(view);
                }
                FinishViews();

                foreach (KeyValuePair<string, Dictionary<string, string>> group in _notes.All())
                {
                    string prefix = "note." + group.Key + ".";
                    Sheet sheet = SheetOf(prefix + "sheet", group.Value);
                    string text, where;
                    group.Value.TryGetValue("text", out text);
                    double[] position = group.Value.TryGetValue("position", out where) ? Cm(Numbers(prefix + "position", where, 2)) : new double[2];
                    LoadNote(sheet, group.Key, group.Value, text ?? string.Empty, position);
                }

                foreach (KeyValuePair<string, Dictionary<string, string>> group in _dimensions.All())
                {
                    string prefix = "dim." + group.Key + ".";
                    Sheet sheet = SheetOf(prefix + "sheet", group.Value);
                    LoadDimension(sheet, group.Key, group.Value);
                }
                FinishDrawingParts();
            }

            private Sheet SheetOf(string key, Dictionary<string, string> values)
            {
                string id;
                if (!values.TryGetValue("sheet", out id) || id.Trim().Length == 0)
                {
                    return _drawing.Sheets.Items[0];
                }
                Sheet sheet = _drawing.Sheets.Find(id.Trim());
                if (sheet == null)
                {
                    throw Bad(key, id, "no sheet." + id.Trim() + ".* lines");
                }
                return sheet;
            }

            // -------------------------------------------------------------- value readers

            private static bool After(string key, string start, out string rest)
            {
                if (key.StartsWith(start, StringComparison.Ordinal) && key.Length > start.Length)
                {
                    rest = key.Substring(start.Length);
                    return true;
                }
                rest = null;
                return false;
            }

            private static bool Word(string id)
            {
                return id.Length > 0 && id.IndexOf('.') < 0;
            }

            private static bool Group(Groups groups, string rest, string value, string[] attributes)
            {
                int dot = rest.IndexOf('.');
                if (dot <= 0 || Array.IndexOf(attributes, rest.Substring(dot + 1)) < 0)
                {
                    return false;
                }
                groups.Put(rest.Substring(0, dot), rest.Substring(dot + 1), value);
                return true;
            }

            private double[] Numbers(string key, string value, int count)
            {
                string[] words = (value ?? string.Empty).Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (count > 0 && words.Length != count)
                {
                    throw Bad(key, value, "expected " + count + " number(s)");
                }
                var numbers = new double[words.Length];
                for (int i = 0; i < words.Length; i++)
                {
                    if (!double.TryParse(words[i], NumberStyles.Float, Invariant, out numbers[i]))
                    {
                        throw Bad(key, value, "'" + words[i] + "' is not a number");
                    }
                }
                return numbers;
            }

            private bool Bool(string key, string value)
            {
                switch ((value ?? string.Empty).Trim().ToLowerInvariant())
                {
                    case "true": case "yes": case "1": return true;
                    case "false": case "no": case "0": return false;
                    default: throw Bad(key, value, "expected true or false");
                }
            }

            private static double[] Cm(double[] millimetres)
            {
                return millimetres.Select(v => v / 10).ToArray();
            }

            private double[][] Placing(string key, string value)
            {
                string[] parts = value.Split('|');
                double[] direction = Numbers(key, parts[0], 3);
                if (direction[0] == 0 && direction[1] == 0 && direction[2] == 0)
                {
                    throw Bad(key, value, "the direction has no length");
                }
                double[] point = parts.Length > 1 ? Cm(Numbers(key, parts[1], 3)) : new double[3];
                return new[] { direction, point };
            }

            private Matrix Transform(string key, string value)
            {
                double[] n = Numbers(key, value, -1);
                var matrix = new Matrix();
                if (n.Length == 3)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        matrix[i, 3] = n[i] / 10;
                    }
                }
                else if (n.Length == 12)
                {
                    for (int row = 0; row < 3; row++)
                    {
                        for (int col = 0; col < 4; col++)
                        {
                            matrix[row, col] = col == 3 ? n[row * 4 + col] / 10 : n[row * 4 + col];
                        }
                    }
                }
                else
                {
                    throw Bad(key, value, "expected x y z or the 12 numbers of a 3x4 matrix");
                }
                return matrix;
            }

            private BOMStructureEnum Bom(string key, string value)
            {
                switch (value.Trim().ToLowerInvariant())
                {
                    case "default": return BOMStructureEnum.kDefaultBOMStructure;
                    case "normal": return BOMStructureEnum.kNormalBOMStructure;
                    case "phantom": return BOMStructureEnum.kPhantomBOMStructure;
                    case "reference": return BOMStructureEnum.kReferenceBOMStructure;
                    case "purchased": return BOMStructureEnum.kPurchasedBOMStructure;
                    case "inseparable": return BOMStructureEnum.kInseparableBOMStructure;
                    default: throw Bad(key, value, "expected normal, phantom, reference, purchased or inseparable");
                }
            }

            private BlockItem Block(string key, string value)
            {
                var words = new List<string>(value.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
                if (words.Count == 0)
                {
                    throw Bad(key, value, "expected line, circle, arc or text");
                }
                string kind = words[0].ToLowerInvariant();
                if (kind == "text")
                {
                    if (words.Count < 5)
                    {
                        throw Bad(key, value, "expected text x1 y1 x2 y2 <text>");
                    }
                    double[] box = Cm(Numbers(key, string.Join(" ", words.GetRange(1, 4)), 4));
                    return new BlockItem { Kind = BlockItemKind.Text, Numbers = box, Text = string.Join(" ", words.GetRange(5, words.Count - 5)) };
                }
                bool construction = words.Count > 1 && string.Equals(words[words.Count - 1], "construction", StringComparison.OrdinalIgnoreCase);
                if (construction)
                {
                    words.RemoveAt(words.Count - 1);
                }
                string numbers = string.Join(" ", words.GetRange(1, words.Count - 1));
                switch (kind)
                {
                    case "line":
                        return new BlockItem { Kind = BlockItemKind.Line, Numbers = Cm(Numbers(key, numbers, 4)), Construction = construction };
                    case "circle":
                        return new BlockItem { Kind = BlockItemKind.Circle, Numbers = Cm(Numbers(key, numbers, 3)), Construction = construction };
                    case "arc":
                        double[] arc = Numbers(key, numbers, 5);
                        return new BlockItem
                        {
                            Kind = BlockItemKind.Arc,
                            Numbers = new[] { arc[0] / 10, arc[1] / 10, arc[2] / 10, arc[3] * Math.PI / 180, arc[4] * Math.PI / 180 },
                            Construction = construction
                        };
                    default:
                        throw Bad(key, value, "expected line, circle, arc or text");
                }
            }

            private void SheetSize(string key, string value, out DrawingSheetSizeEnum size, out double width, out double height)
            {
                string text = (value ?? string.Empty).Trim();
                string[] words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2 && (words[1].ToLowerInvariant() == "landscape" || words[1].ToLowerInvariant() == "portrait"))
                {
                    // A standard size turned: "A4 landscape".
                    SheetSize(key, words[0], out size, out width, out height);
                    if (size == DrawingSheetSizeEnum.kCustomDrawingSheetSize)
                    {
                        throw Bad(key, value, "only a standard size is turned");
                    }
                    if ((words[1].ToLowerInvariant() == "landscape") != (width >= height))
                    {
                        double swap = width;
                        width = height;
                        height = swap;
                    }
                    return;
                }
                switch (text.ToUpperInvariant())
                {
                    case "A0": size = DrawingSheetSizeEnum.kA0DrawingSheetSize; break;
                    case "A1": size = DrawingSheetSizeEnum.kA1DrawingSheetSize; break;
                    case "A2": size = DrawingSheetSizeEnum.kA2DrawingSheetSize; break;
                    case "A3": size = DrawingSheetSizeEnum.kA3DrawingSheetSize; break;
                    case "A4": size = DrawingSheetSizeEnum.kA4DrawingSheetSize; break;
                    default:
                        string[] parts = text.ToLowerInvariant().Split('x');
                        if (parts.Length != 2)
                        {
                            throw Bad(key, value, "expected A0 to A4, or <width> x <height>");
                        }
                        size = DrawingSheetSizeEnum.kCustomDrawingSheetSize;
                        width = Numbers(key, parts[0], 1)[0] / 10;
                        height = Numbers(key, parts[1], 1)[0] / 10;
                        return;
                }
                Sheet.StandardSize(size, out width, out height);
            }

            private InvalidDataException Bad(string key, string value, string why)
            {
                return new InvalidDataException(_path + ": " + key + "=" + value + ": " + why + ".");
            }
        }

        /// <summary>The keys a document writes, in order.</summary>
        private sealed partial class Writer
        {
            private readonly DocumentFile _file;
            private readonly Document _document;
            private readonly string _path;

            internal Writer(DocumentFile file, Document document, string path)
            {
                _file = file;
                _document = document;
                _path = path;
            }

            internal List<KeyValuePair<string, string>> Entries { get; } = new List<KeyValuePair<string, string>>();

            internal void Produce()
            {
                ComponentDefinition definition = ComponentDefinition.Of(_document);
                string kind = _document is DrawingDocument ? "drawing"
                    : definition is SheetMetalComponentDefinition ? "sheetmetal"
                    : definition is WeldmentComponentDefinition ? "weldment"
                    : definition is AssemblyComponentDefinition ? "assembly"
                    : "part";
                Add("kind", kind);

                foreach (PropertySet set in _document.PropertySets)
                {
                    foreach (Property property in set)
                    {
                        if (property.Computed != null)
                        {
                            continue; // read from the model (Mass), not kept in the file
                        }
                        string key = "prop." + set.Name + "." + property.Name;
                        string value = property.Value == null ? string.Empty
                            : property.Value is DateTime ? ((DateTime)property.Value).ToString("yyyy-MM-dd HH:mm:ss", Invariant)
                            : Convert.ToString(property.Value, Invariant);
                        if (value.Length > 0 || set.Name == UserDefinedSet || _file.Get(key) != null)
                        {
                            Add(key, value);
                        }
                    }
                }
                foreach (FileLink link in _document.ImportedFiles)
                {
                    Add("ref." + link.Id, link.ToWrite(_path));
                }
                foreach (DocumentInterest interest in _document.DocumentInterests.Items)
                {
                    Add("interest." + interest.Id, interest.ClientId + "|" + interest.Name);
                }

                if (definition != null)
                {
                    ProduceDefinition(definition);
                }
                var part = definition as PartComponentDefinition;
                if (part != null)
                {
                    ProducePart(part);
                }
                var assembly = definition as AssemblyComponentDefinition;
                if (assembly != null)
                {
                    ProduceAssembly(assembly);
                }
                var drawing = _document as DrawingDocument;
                if (drawing != null)
                {
                    ProduceDrawing(drawing);
                }
            }

            private void ProduceDefinition(ComponentDefinition definition)
            {
                var sheetMetal = definition as SheetMetalComponentDefinition;
                foreach (Parameter parameter in definition.Parameters.Own)
                {
                    if (sheetMetal != null && ReferenceEquals(parameter, sheetMetal.Thickness))
                    {
                        continue;
                    }
                    string kind = parameter.ParameterType == ParameterTypeEnum.kModelParameter ? "model"
                        : parameter.ParameterType == ParameterTypeEnum.kReferenceParameter ? "reference"
                        : "user";
                    Add("param." + parameter.Name, parameter.Expression + "|" + parameter.Units + "|" + kind);
                }
                foreach (PartFeature feature in definition.Features.Items)
                {
                    Add("feature." + feature.Id, feature.Text ?? feature.Name);
                }
                foreach (ModelCurve curve in definition.Curves)
                {
                    Add("curve." + curve.Id, curve.Text);
                }
                Optional("bom", BomText(definition.BOMStructure), definition.BOMStructure == BOMStructureEnum.kNormalBOMStructure);
                foreach (WorkPlane plane in definition.WorkPlanes.Items)
                {
                    string key = "workplane." + plane.Name;
                    if (!plane.IsCoordinateSystemElement)
                    {
                        Add(key, Nums(plane.NormalVector) + "|" + Nums(Mm(plane.RootValues)));
                    }
                    if (plane.SizeSet)
                    {
                        double[] min, max;
                        plane.Size(out min, out max);
                        Add(key + ".size", Nums(Mm(min)) + " " + Nums(Mm(max)));
                    }
                    Optional(key + ".autoresize", Bool(plane.AutoResize), plane.AutoResize);
                }
                foreach (WorkAxis axis in definition.WorkAxes.Items)
                {
                    string key = "workaxis." + axis.Name;
                    if (!axis.IsCoordinateSystemElement)
                    {
                        Add(key, Nums(axis.Direction) + "|" + Nums(Mm(axis.RootValues)));
                    }
                    if (axis.SizeSet)
                    {
                        double[] min, max;
                        axis.Size(out min, out max);
                        Add(key + ".size", Nums(Mm(min)) + " " + Nums(Mm(max)));
                    }
                    Optional(key + ".autoresize", Bool(axis.AutoResize), axis.AutoResize);
                }
            }

            private void ProducePart(PartComponentDefinition part)
            {
                SolidData solid = part.OwnSolid;
                if (solid != null)
                {
                    if (solid.Min != null)
                    {
                        Add("range.min", Nums(Mm(solid.Min)));
                        Add("range.max", Nums(Mm(solid.Max)));
                    }
                    Optional("volume", Num(solid.VolumeCm3 * 1000), solid.VolumeCm3 == 0);
                    Optional("area", Num(solid.AreaCm2 * 100), solid.AreaCm2 == 0);
                    if (solid.MassKg.HasValue) Add("mass", Num(solid.MassKg.Value));
                    if (solid.Centre != null) Add("center", Nums(Mm(solid.Centre)));
                    Optional("bodies", solid.Bodies.ToString(Invariant), solid.Bodies == 1);
                    Optional("faces", solid.Faces.ToString(Invariant), solid.Faces == 0);
                    Optional("edges", solid.Edges.ToString(Invariant), solid.Edges == 0);
                }
                if (part.MaterialName != null) Add("material", part.MaterialName);
                if (part.MaterialDensity.HasValue) Add("material.density", Num(part.MaterialDensity.Value));
                Optional("contentmember", Bool(part.IsContentMember), !part.IsContentMember);
                foreach (PlanarSketch sketch in part.Sketches.Items)
                {
                    Add("sketch." + sketch.Id, sketch.Name);
                }
                foreach (Sketch3D sketch in part.Sketches3D.Items)
                {
                    Add("sketch3d." + sketch.Id, sketch.Name);
                }
                foreach (DerivedPartComponent component in part.ReferenceComponents.DerivedPartComponents.Items)
                {
                    string key = "derived." + component.Id;
                    Add(key + ".file", component.Link.ToWrite(_path));
                    Optional(key + ".solids", Bool(component.State.Solids), component.State.Solids);
                    if (component.State.MirrorPlane.HasValue)
                    {
                        DerivedPartMirrorPlaneEnum plane = component.State.MirrorPlane.Value;
                        Add(key + ".mirror", plane == DerivedPartMirrorPlaneEnum.kDerivedPartMirrorPlaneXZ ? "XZ"
                            : plane == DerivedPartMirrorPlaneEnum.kDerivedPartMirrorPlaneYZ ? "YZ" : "XY");
                    }
                    if (component.State.Parameters.Count > 0)
                    {
                        Add(key + ".params", string.Join(",", component.State.Parameters.OrderBy(n => n, StringComparer.Ordinal)));
                    }
                }
                foreach (DerivedAssemblyComponent component in part.ReferenceComponents.DerivedAssemblyComponents.Items)
                {
                    Add("derived." + component.Id + ".file", component.Link.ToWrite(_path));
                }
                foreach (SketchBlockDefinition block in part.SketchBlockDefinitions.Items)
                {
                    int next = 1;
                    foreach (BlockItem item in block.Items)
                    {
                        string id = item.Id ?? next.ToString(Invariant);
                        next++;
                        Add("block." + block.Name + "." + id, BlockText(item));
                    }
                }

                var sheetMetal = part as SheetMetalComponentDefinition;
                if (sheetMetal != null)
                {
                    Add("sheetmetal.thickness", sheetMetal.Thickness.Expression);
                    Optional("sheetmetal.style", sheetMetal.StyleName + (sheetMetal.StyleThickness == null ? string.Empty : "|" + sheetMetal.StyleThickness),
                        sheetMetal.StyleName == "Default" && sheetMetal.StyleThickness == null);
                    Optional("sheetmetal.usestylethickness", Bool(sheetMetal.UseSheetMetalStyleThickness), sheetMetal.UseSheetMetalStyleThickness);
                    if (sheetMetal.Flat != null)
                    {
                        Add("flat.width", Num(sheetMetal.Flat.Width * 10));
                        Add("flat.length", Num(sheetMetal.Flat.Length * 10));
                        foreach (ModelCurve curve in sheetMetal.Flat.Curves)
                        {
                            Add("flat.curve." + curve.Id, curve.Text);
                        }
                    }
                }
            }

            private void ProduceAssembly(AssemblyComponentDefinition assembly)
            {
                foreach (ComponentOccurrence occurrence in assembly.Occurrences.Natives)
                {
                    string key = "occ." + occurrence.Id + ".";
                    Add(key + "file", occurrence.Link.ToWrite(_path));
                    Add(key + "name", occurrence.Name);
                    Matrix transform = occurrence.Transformation;
                    bool moved = transform.HasRotation || transform[0, 3] != 0 || transform[1, 3] != 0 || transform[2, 3] != 0;
                    Optional(key + "transform", TransformText(transform), !moved);
                    Optional(key + "visible", Bool(occurrence.Visible), occurrence.Visible);
                    Optional(key + "suppressed", Bool(occurrence.Suppressed), !occurrence.Suppressed);
                    Optional(key + "grounded", Bool(occurrence.Grounded), !occurrence.Grounded);
                    Optional(key + "bom", BomText(occurrence.BOMStructure), occurrence.BOMStructure == BOMStructureEnum.kDefaultBOMStructure);
                    if (occurrence.Freedom != null)
                    {
                        Add(key + "dof", occurrence.Freedom[0].ToString(Invariant) + " " + occurrence.Freedom[1].ToString(Invariant));
                    }
                }
                foreach (AssemblyConstraint constraint in assembly.Constraints.Items)
                {
                    Add("constraint." + constraint.Id, constraint.Kind + "|" + constraint.OneText + "|" + constraint.TwoText + "|" + Num(constraint.OffsetCm * 10));
                }
                RepresentationsManager manager = assembly.RepresentationsManager;
                int generated = 1;
                foreach (PositionalRepresentation representation in manager.PositionalRepresentations.Items)
                {
                    if (!representation.Master)
                    {
                        Add("posrep." + (representation.Id ?? (generated++).ToString(Invariant)), representation.Name);
                    }
                }
                Optional("posrep.active", manager.ActivePositionalRepresentation.Name, manager.ActivePositionalRepresentation.Master);
                foreach (InterferenceEntry entry in assembly.Interferences)
                {
                    Add("interference." + entry.Id, entry.One + "|" + entry.Two + "|" + Num(entry.VolumeCm3 * 1000));
                }
            }

            private void ProduceDrawing(DrawingDocument drawing)
            {
                foreach (SheetFormat format in drawing.SheetFormats.Items)
                {
                    Add("sheetformat." + format.Id, format.Name + "|" + SizeText(format.Size, format.Width, format.Height));
                }
                ProduceDrawingParts(drawing);
                if (drawing.LinearPrecisionPlaces.HasValue)
                {
                    Add("dimstyle.precision", drawing.LinearPrecisionPlaces.Value.ToString(Invariant));
                }
            }

            private void Add(string key, string value)
            {
                Entries.Add(new KeyValuePair<string, string>(key, value ?? string.Empty));
            }

            /// <summary>A key whose value is the default is left out, unless the file has it already.</summary>
            private void Optional(string key, string value, bool isDefault)
            {
                if (!isDefault || _file.Get(key) != null)
                {
                    Add(key, value);
                }
            }

            private static string BlockText(BlockItem item)
            {
                double[] n = item.Numbers;
                string tail = item.Construction ? " construction" : string.Empty;
                switch (item.Kind)
                {
                    case BlockItemKind.Circle: return "circle " + Nums(Mm(n)) + tail;
                    case BlockItemKind.Arc:
                        return "arc " + Num(n[0] * 10) + " " + Num(n[1] * 10) + " " + Num(n[2] * 10) + " "
                               + Num(n[3] * 180 / Math.PI) + " " + Num(n[4] * 180 / Math.PI) + tail;
                    case BlockItemKind.Text: return "text " + Nums(Mm(n)) + " " + item.Text;
                    default: return "line " + Nums(Mm(n)) + tail;
                }
            }

            private static string TransformText(Matrix transform)
            {
                if (!transform.HasRotation)
                {
                    return Num(transform[0, 3] * 10) + " " + Num(transform[1, 3] * 10) + " " + Num(transform[2, 3] * 10);
                }
                var numbers = new List<string>();
                for (int row = 0; row < 3; row++)
                {
                    for (int col = 0; col < 4; col++)
                    {
                        numbers.Add(Num(col == 3 ? transform[row, col] * 10 : transform[row, col]));
                    }
                }
                return string.Join(" ", numbers);
            }

            private static string BomText(BOMStructureEnum bom)
            {
                switch (bom)
                {
                    case BOMStructureEnum.kNormalBOMStructure: return "normal";
                    case BOMStructureEnum.kPhantomBOMStructure: return "phantom";
                    case BOMStructureEnum.kReferenceBOMStructure: return "reference";
                    case BOMStructureEnum.kPurchasedBOMStructure: return "purchased";
                    case BOMStructureEnum.kInseparableBOMStructure: return "inseparable";
                    default: return "default";
                }
            }

            private static string SizeText(DrawingSheetSizeEnum size, double width, double height)
            {
                switch (size)
                {
                    case DrawingSheetSizeEnum.kA0DrawingSheetSize: return "A0";
                    case DrawingSheetSizeEnum.kA1DrawingSheetSize: return "A1";
                    case DrawingSheetSizeEnum.kA2DrawingSheetSize: return "A2";
                    case DrawingSheetSizeEnum.kA3DrawingSheetSize: return "A3";
                    case DrawingSheetSizeEnum.kA4DrawingSheetSize: return "A4";
                    default: return Num(width * 10) + " x " + Num(height * 10);
                }
            }

            private static string Bool(bool value)
            {
                return value ? "true" : "false";
            }

            private static double[] Mm(double[] centimetres)
            {
                return centimetres.Select(v => v * 10).ToArray();
            }

            private static string Num(double value)
            {
                return Math.Round(value, 9).ToString("0.#########", Invariant);
            }

            private static string Nums(double[] values)
            {
                return string.Join(" ", values.Select(Num));
            }
        }
    }
}
