// Stand-in for Autodesk Inventor's API: the document file keys of model edges (curve.*, flat.curve.*) and of what a
// drawing holds beyond sheets and plain views: view orientation and parents, sketches, dimensions on intents, centre
// marks, centerlines, notes of every kind, hole tables, parts lists, balloons, sketched symbols, border and title
// block (see DocumentFile.cs for the format). An intent is written as "<view id>|<curve>[|<point>] @ x y": where it
// attaches, then where that was on the sheet (mm), which is what is kept when the curve cannot be found again.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Inventor
{
    internal sealed partial class DocumentFile
    {
        private sealed partial class Reader
        {
            private readonly List<ModelCurve> _flatCurves = new List<ModelCurve>();
            private readonly Groups _marks = new Groups();
            private readonly Groups _centerlines = new Groups();
            private readonly Groups _holeTables = new Groups();
            private readonly Groups _partsLists = new Groups();
            private readonly Groups _balloons = new Groups();
            private readonly Groups _symbols = new Groups();
            private readonly Dictionary<string, string> _viewSketches = new Dictionary<string, string>(StringComparer.Ordinal);
            private readonly List<Tuple<string, string, string>> _sketchItems = new List<Tuple<string, string, string>>();
            private readonly List<Tuple<string, string, string>> _symbolItems = new List<Tuple<string, string, string>>();
            private readonly List<string> _partsListStyles = new List<string>();
            private readonly Dictionary<string, Dictionary<string, string>> _viewValues = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);

            // What needs the models open (the views' curves): attached once the drawing's links are resolved.
            private readonly List<Action> _attach = new List<Action>();

            /// <summary>
            /// A model edge: line x1 y1 z1 x2 y2 z2 | circle cx cy cz r [nx ny nz] | arc cx cy cz r start end [nx ny nz]
            /// (mm, degrees counter-clockwise about the normal, which defaults to 0 0 1), then marks after "|": bendup,
            /// benddown, thread [designation], hole.
            /// </summary>
            private ModelCurve Curve(string key, string id, string value)
            {
                string[] parts = value.Split('|');
                var words = new List<string>(parts[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
                if (words.Count == 0)
                {
                    throw Bad(key, value, "expected line, circle or arc");
                }
                var curve = new ModelCurve { Id = id, Text = value.Trim() };
                double[] n = Numbers(key, string.Join(" ", words.Skip(1)), -1);
                switch (words[0].ToLowerInvariant())
                {
                    // Model edges here are only lines, circles and arcs, and any other first word
                    // throws. Inventor's drawing curves also come as ellipses, splines and other
                    // curve types.
                    case "line":
                        if (n.Length != 6) throw Bad(key, value, "a line is x1 y1 z1 x2 y2 z2");
                        curve.Kind = ModelCurveKind.Line;
                        curve.A = Cm(n.Take(3).ToArray());
                        curve.B = Cm(n.Skip(3).ToArray());
                        break;
                    case "circle":
                        if (n.Length != 4 && n.Length != 7) throw Bad(key, value, "a circle is cx cy cz r [nx ny nz]");
                        curve.Kind = ModelCurveKind.Circle;
                        curve.A = Cm(n.Take(3).ToArray());
                        curve.Radius = n[3] / 10;
                        curve.SetPlane(Normal(key, value, n.Length == 7 ? n.Skip(4).ToArray() : new double[] { 0, 0, 1 }));
                        break;
                    case "arc":
                        if (n.Length != 6 && n.Length != 9) throw Bad(key, value, "an arc is cx cy cz r start end [nx ny nz]");
                        curve.Kind = ModelCurveKind.Arc;
                        curve.A = Cm(n.Take(3).ToArray());
                        curve.Radius = n[3] / 10;
                        curve.Start = n[4] * Math.PI / 180;
                        curve.End = n[5] * Math.PI / 180;
                        curve.SetPlane(Normal(key, value, n.Length == 9 ? n.Skip(6).ToArray() : new double[] { 0, 0, 1 }));
                        break;
                    default:
                        throw Bad(key, value, "expected line, circle or arc");
                }
                if (curve.Kind != ModelCurveKind.Line && curve.Radius <= 0)
                {
                    throw Bad(key, value, "the radius is positive");
                }
                foreach (string mark in parts.Skip(1))
                {
                    string text = mark.Trim();
                    string word = text.Split(' ')[0].ToLowerInvariant();
                    switch (word)
                    {
                        case "": break;
                        case "bendup": curve.Edge = DrawingEdgeTypeEnum.kBendUpEdge; break;
                        case "benddown": curve.Edge = DrawingEdgeTypeEnum.kBendDownEdge; break;
                        case "hole": curve.Hole = true; break;
                        case "thread":
                            curve.Edge = DrawingEdgeTypeEnum.kThreadEdge;
                            curve.Thread = text.Substring(word.Length).Trim();
                            break;
                        default: throw Bad(key, value, "a mark is bendup, benddown, thread [designation] or hole");
                    }
                }
                return curve;
            }

            private double[] Normal(string key, string value, double[] normal)
            {
                if (Vec.Length(normal) < 1e-12)
                {
                    throw Bad(key, value, "the normal has no length");
                }
                return normal;
            }

            /// <summary>The drawing keys besides sheets, plain views, notes and dimensions.</summary>
            private bool TakeDrawingParts(string key, string value)
            {
                string rest;
                if (key == "border")
                {
                    _drawing.BorderMargins = Cm(Numbers(key, value, 4));
                    return true;
                }
                if (key == "titleblock")
                {
                    _drawing.TitleBlockSize = Cm(Numbers(key, value, 2));
                    return true;
                }
                if (After(key, "partsliststyle.", out rest) && Word(rest))
                {
                    _partsListStyles.Add(value.Trim());
                    return true;
                }
                if (After(key, "mark.", out rest))
                {
                    return Group(_marks, rest, value, new[] { "sheet", "position", "intent" });
                }
                if (After(key, "centerline.", out rest))
                {
                    return Group(_centerlines, rest, value, new[] { "sheet", "kind", "points" });
                }
                if (After(key, "holetable.", out rest))
                {
                    return Group(_holeTables, rest, value, new[] { "sheet", "view", "position", "circularcuts", "centermarks" }, "row.");
                }
                if (After(key, "partslist.", out rest))
                {
                    return Group(_partsLists, rest, value, new[] { "sheet", "view", "position", "style" }, "row.");
                }
                if (After(key, "balloon.", out rest))
                {
                    return Group(_balloons, rest, value, new[] { "sheet", "position", "value", "intent" });
                }
                if (After(key, "symbol.", out rest))
                {
                    return Group(_symbols, rest, value, new[] { "sheet", "definition", "position", "rotation", "scale" }, "prompt.");
                }
                if (After(key, "symboldef.", out rest))
                {
                    int dot = rest.LastIndexOf('.');
                    if (dot <= 0 || dot == rest.Length - 1)
                    {
                        return false;
                    }
                    _symbolItems.Add(Tuple.Create(rest.Substring(0, dot), rest.Substring(dot + 1), value));
                    return true;
                }
                if (After(key, "viewsketch.", out rest))
                {
                    if (Word(rest))
                    {
                        _viewSketches[rest] = value.Trim();
                        return true;
                    }
                    int dot = rest.IndexOf('.');
                    _sketchItems.Add(Tuple.Create(rest.Substring(0, dot), rest.Substring(dot + 1), value));
                    return true;
                }
                return false;
            }

            /// <summary>Like Group, also taking attributes that start with a prefix ("row.1", "prompt.2").</summary>
            private static bool Group(Groups groups, string rest, string value, string[] attributes, string prefix)
            {
                int dot = rest.IndexOf('.');
                if (dot > 0 && rest.Substring(dot + 1).StartsWith(prefix, StringComparison.Ordinal) && rest.Length > dot + 1 + prefix.Length)
                {
                    groups.Put(rest.Substring(0, dot), rest.Substring(dot + 1), value);
                    return true;
                }
                return Group(groups, rest, value, attributes);
            }

            /// <summary>A view read from the file, of its kind, with its orientation, turn, style and label.</summary>
            private DrawingView NewView(Sheet sheet, string id, FileLink link, string name, Dictionary<string, string> values)
            {
                string prefix = "view." + id + ".";
                string text;
                string kind = values.TryGetValue("kind", out text) ? text.Trim().ToLowerInvariant() : "base";
                DrawingView view;
                // Only base, projected and section views are read, and any other kind throws.
                // Inventor also has auxiliary, detail, draft and overlay views.
                switch (kind)
                {
                    case "base": view = new DrawingView(sheet, id, link, name); break;
                    case "projected": view = new DrawingView(sheet, id, link, name, DrawingViewTypeEnum.kProjectedDrawingViewType); break;
                    case "section": view = new SectionDrawingView(sheet, id, link, name, null); break;
                    default: throw Bad(prefix + "kind", text, "the kind is base, projected or section");
                }
                double[] toward, up;
                Orientation(prefix + "orientation", values.TryGetValue("orientation", out text) ? text : "front", out toward, out up);
                view.LoadOrientation(toward, up);
                if (values.TryGetValue("rotation", out text))
                {
                    view.LoadRotation(Numbers(prefix + "rotation", text, 1)[0] * Math.PI / 180);
                }
                if (values.TryGetValue("style", out text))
                {
                    // Only the two hidden-line styles are read, and any other word throws.
                    // Inventor also has shaded styles and a style taken from the base view.
                    switch (text.Trim().ToLowerInvariant())
                    {
                        case "hidden": view.ViewStyle = DrawingViewStyleEnum.kHiddenLineDrawingViewStyle; break;
                        case "hiddenremoved": view.ViewStyle = DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle; break;
                        default: throw Bad(prefix + "style", text, "the style is hiddenremoved or hidden");
                    }
                }
                if (values.TryGetValue("label", out text))
                {
                    double[] at = Cm(Numbers(prefix + "label", text, 2));
                    view.LoadLabel(true, new Point2d(at[0], at[1]));
                }
                _viewValues[id] = values;
                return view;
            }

            /// <summary>front, back, top, bottom, left, right, iso-top-right ... or "dx dy dz ux uy uz" (towards the viewer, then up).</summary>
            private void Orientation(string key, string value, out double[] toward, out double[] up)
            {
                string word = value.Trim().ToLowerInvariant();
                foreach (ViewOrientationTypeEnum name in Orientations.Named)
                {
                    if (Orientations.Word(name) == word)
                    {
                        Orientations.TryGet(name, out toward, out up);
                        return;
                    }
                }
                double[] n = Numbers(key, value, 6);
                if (Vec.Length(n.Take(3).ToArray()) < 1e-12 || Vec.Length(Vec.Cross(n.Take(3).ToArray(), n.Skip(3).ToArray())) < 1e-12)
                {
                    throw Bad(key, value, "expected a standard orientation, or a direction and an up direction across it");
                }
                toward = n.Take(3).ToArray();
                up = n.Skip(3).ToArray();
            }

            /// <summary>Parents of projected and section views, then what needs the models: cut sketches and origins.</summary>
            private void FinishViews()
            {
                var all = _drawing.Sheets.Items.SelectMany(s => s.DrawingViews.Items).ToList();
                foreach (DrawingView view in all)
                {
                    Dictionary<string, string> values = _viewValues[view.Id];
                    string text;
                    if (values.TryGetValue("parent", out text))
                    {
                        DrawingView parent = all.Find(v => v.Id == text.Trim());
                        if (parent == null)
                        {
                            throw Bad("view." + view.Id + ".parent", text, "no view of that id");
                        }
                        view.ParentView = parent;
                    }
                }
            }

            private void LoadNote(Sheet sheet, string id, Dictionary<string, string> values, string text, double[] position)
            {
                string prefix = "note." + id + ".";
                string kind;
                kind = values.TryGetValue("kind", out kind) ? kind.Trim().ToLowerInvariant() : "general";
                var data = new NoteData(sheet, id, kind, text, position[0], position[1]);
                string value;
                if (values.TryGetValue("value", out value))
                {
                    data.Value = value;
                }
                // Only these five note kinds are read, and any other kind throws. Inventor's
                // DrawingNotes also hold punch notes and other kinds.
                switch (kind)
                {
                    case "general": sheet.DrawingNotes.GeneralNotes.Items.Add(new GeneralNote(data)); break;
                    case "leader": sheet.DrawingNotes.LeaderNotes.Items.Add(new LeaderNote(data)); break;
                    case "bend": sheet.DrawingNotes.BendNotes.Items.Add(new BendNote(data)); break;
                    case "chamfer": sheet.DrawingNotes.ChamferNotes.Items.Add(new ChamferNote(data)); break;
                    case "hole": sheet.DrawingNotes.HoleThreadNotes.Items.Add(new HoleThreadNote(data)); break;
                    default: throw Bad(prefix + "kind", kind, "the kind is general, leader, bend, chamfer or hole");
                }
                foreach (string attribute in new[] { "attached", "attached2" })
                {
                    string intent;
                    if (values.TryGetValue(attribute, out intent))
                    {
                        _attach.Add(() =>
                        {
                            GeometryIntent found = ReadIntent(sheet, intent);
                            if (found != null) data.Attached.Add(found);
                        });
                    }
                }
            }

            private void LoadDimension(Sheet sheet, string id, Dictionary<string, string> values)
            {
                string prefix = "dim." + id + ".";
                string text;
                string type = values.TryGetValue("type", out text) ? text.Trim().ToLowerInvariant() : "plain";
                double[] position = values.TryGetValue("position", out text) ? Cm(Numbers(prefix + "position", text, 2)) : new double[2];
                var origin = new Point2d(position[0], position[1]);
                DrawingDimension dimension;
                // Inventor's sheets also hold baseline and chain dimension sets, which are not
                // read here; only these single dimensions and ordinate sets are. A missing type
                // gives "plain", which makes a bare DrawingDimension.
                switch (type)
                {
                    case "plain": dimension = new DrawingDimension(sheet, id, DimensionKind.Plain, origin); break;
                    case "horizontal": dimension = new LinearGeneralDimension(sheet, id, DimensionTypeEnum.kHorizontalDimensionType, origin, true); break;
                    case "vertical": dimension = new LinearGeneralDimension(sheet, id, DimensionTypeEnum.kVerticalDimensionType, origin, true); break;
                    case "aligned": dimension = new LinearGeneralDimension(sheet, id, DimensionTypeEnum.kAlignedDimensionType, origin, true); break;
                    case "diameter": dimension = new DiameterGeneralDimension(sheet, id, origin); break;
                    case "radius": dimension = new RadiusGeneralDimension(sheet, id, origin); break;
                    case "angular": dimension = new AngularGeneralDimension(sheet, id, origin); break;
                    case "ordinate-x": dimension = new OrdinateDimension(sheet, id, true, origin); break;
                    case "ordinate-y": dimension = new OrdinateDimension(sheet, id, false, origin); break;
                    default:
                        throw Bad(prefix + "type", type, "the type is horizontal, vertical, aligned, diameter, radius, angular, ordinate-x or ordinate-y");
                }
                string shown;
                values.TryGetValue("text", out shown);
                dimension.StoredText = shown ?? string.Empty;
                if (values.TryGetValue("attached", out text))
                {
                    dimension.LoadAttached(Bool(prefix + "attached", text));
                }
                if (values.TryGetValue("value", out text))
                {
                    double number = Numbers(prefix + "value", text, 1)[0];
                    dimension.StoredValue = type == "angular" ? number * Math.PI / 180 : number / 10;
                }
                if (values.TryGetValue("formatted", out text))
                {
                    dimension.Label.Formatted = text;
                }
                if (values.TryGetValue("precision", out text))
                {
                    dimension.LoadPrecision((int)Numbers(prefix + "precision", text, 1)[0]);
                }
                var linear = dimension as LinearGeneralDimension;
                if (linear != null && values.TryGetValue("arrows", out text))
                {
                    linear.ArrowheadsInside = text.Trim().ToLowerInvariant() != "outside";
                }
                if (values.TryGetValue("tolerance", out text))
                {
                    string[] fits = text.Split('|');
                    dimension.Fit.Load(fits[0].Trim(), fits.Length > 1 ? fits[1].Trim() : string.Empty);
                }
                var ordinate = dimension as OrdinateDimension;
                if (ordinate != null)
                {
                    string setId = values.TryGetValue("set", out text) ? text.Trim() : id;
                    OrdinateDimensionSet set = sheet.DrawingDimensions.OrdinateDimensionSets.Items.Find(o => o.Id == setId);
                    if (set == null)
                    {
                        set = new OrdinateDimensionSet(sheet, setId, type == "ordinate-x");
                        sheet.DrawingDimensions.OrdinateDimensionSets.Items.Add(set);
                    }
                    if (values.TryGetValue("running", out text))
                    {
                        set.LoadRunning(Bool(prefix + "running", text));
                    }
                    set.Join(ordinate);
                }
                foreach (string attribute in new[] { "intent1", "intent2" })
                {
                    string intent;
                    if (values.TryGetValue(attribute, out intent))
                    {
                        _attach.Add(() =>
                        {
                            GeometryIntent found = ReadIntent(sheet, intent);
                            if (found != null) dimension.Intents.Add(found);
                        });
                    }
                }
                sheet.DrawingDimensions.Items.Add(dimension);
            }

            /// <summary>"&lt;intent&gt; @ x y": the intent found again, else a loose point at x y (mm); null without either.</summary>
            private static GeometryIntent ReadIntent(Sheet sheet, string text)
            {
                int at = text.LastIndexOf(" @ ", StringComparison.Ordinal);
                Point2d fallback = null;
                string intent = text;
                if (at >= 0)
                {
                    string[] words = text.Substring(at + 3).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    double x, y;
                    if (words.Length == 2 && double.TryParse(words[0], NumberStyles.Float, Invariant, out x)
                        && double.TryParse(words[1], NumberStyles.Float, Invariant, out y))
                    {
                        fallback = new Point2d(x / 10, y / 10);
                    }
                    intent = text.Substring(0, at);
                }
                return GeometryIntent.FromText(sheet, intent, fallback);
            }

            /// <summary>Centre marks, centerlines, sketches, tables, balloons and symbols; then, once the models are open, their intents.</summary>
            private void FinishDrawingParts()
            {
                if (_partsListStyles.Count > 0)
                {
                    _drawing.StylesManager.PartsListStyles.Items.Clear();
                    _drawing.StylesManager.PartsListStyles.Items.AddRange(_partsListStyles.Select(n => new PartsListStyle(n)));
                }
                foreach (var item in _symbolItems)
                {
                    SketchedSymbolDefinition definition = _drawing.SketchedSymbolDefinitions.Items.Find(d => d.Name == item.Item1);
                    if (definition == null)
                    {
                        definition = new SketchedSymbolDefinition(_drawing, item.Item1);
                        _drawing.SketchedSymbolDefinitions.Items.Add(definition);
                    }
                    BlockItem block = Block("symboldef." + item.Item1 + "." + item.Item2, item.Item3);
                    block.Id = item.Item2;
                    definition.Sketch.Items.Add(block);
                }

                var views = _drawing.Sheets.Items.SelectMany(s => s.DrawingViews.Items).ToList();
                foreach (KeyValuePair<string, string> entry in _viewSketches)
                {
                    DrawingView view = views.Find(v => v.Id == entry.Value);
                    if (view == null)
                    {
                        throw Bad("viewsketch." + entry.Key, entry.Value, "no view of that id");
                    }
                    var sketch = new DrawingSketch(_drawing, view, entry.Key);
                    foreach (var item in _sketchItems.Where(i => i.Item1 == entry.Key))
                    {
                        string key = "viewsketch." + item.Item1 + "." + item.Item2;
                        if (item.Item2.StartsWith("constraint.", StringComparison.Ordinal))
                        {
                            sketch.Constraints.Add(item.Item3.Trim());
                            continue;
                        }
                        string[] words = item.Item3.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        BlockItem block = words.Length > 0 && words[0] == "point"
                            ? new BlockItem { Kind = BlockItemKind.Point, Numbers = Cm(Numbers(key, string.Join(" ", words.Skip(1)), 2)) }
                            : Block(key, item.Item3);
                        block.Id = item.Item2;
                        sketch.Items.Add(block);
                    }
                    view.Sketches.Items.Add(sketch);
                }
                foreach (var orphan in _sketchItems.Where(i => !_viewSketches.ContainsKey(i.Item1)))
                {
                    throw Bad("viewsketch." + orphan.Item1 + "." + orphan.Item2, orphan.Item3, "the sketch names no view (viewsketch." + orphan.Item1 + "=<view id>)");
                }
                foreach (DrawingView view in views)
                {
                    Dictionary<string, string> values = _viewValues[view.Id];
                    string text;
                    var section = view as SectionDrawingView;
                    if (section != null && values.TryGetValue("cut", out text))
                    {
                        section.Cut = views.SelectMany(v => v.Sketches.Items).FirstOrDefault(k => k.Id == text.Trim());
                    }
                    if (values.TryGetValue("hidden", out text))
                    {
                        string[] keys = text.Split(',').Select(k => k.Trim()).Where(k => k.Length > 0).ToArray();
                        DrawingView owner = view;
                        _attach.Add(() =>
                        {
                            foreach (string curveKey in keys)
                            {
                                DrawingCurve curve = owner.FindCurve(curveKey);
                                if (curve != null)
                                {
                                    curve.Segments[1].Visible = false;
                                }
                            }
                        });
                    }
                    if (values.TryGetValue("origin", out text))
                    {
                        string origin = text, offset;
                        double[] relative = values.TryGetValue("originoffset", out offset) ? Cm(Numbers("view." + view.Id + ".originoffset", offset, 2)) : new double[2];
                        DrawingView owner = view;
                        _attach.Add(() =>
                        {
                            GeometryIntent found = ReadIntent(owner.Sheet, origin);
                            if (found != null)
                            {
                                owner.OriginIndicator = new OriginIndicator(owner, found);
                                owner.OriginIndicator.Load(relative[0], relative[1]);
                            }
                        });
                    }
                }

                // Marks first: dimensions and notes may attach to them.
                var markAttach = new List<Action>();
                foreach (KeyValuePair<string, Dictionary<string, string>> group in _marks.All())
                {
                    string prefix = "mark." + group.Key + ".";
                    Sheet sheet = SheetOf(prefix + "sheet", group.Value);
                    string text;
                    double[] at = group.Value.TryGetValue("position", out text) ? Cm(Numbers(prefix + "position", text, 2)) : new double[2];
                    string intent = group.Value.TryGetValue("intent", out text) ? text : null;
                    var loose = new Centermark(sheet, group.Key, null, new Point2d(at[0], at[1]));
                    sheet.Centermarks.Items.Add(loose);
                    if (intent != null)
                    {
                        markAttach.Add(() =>
                        {
                            GeometryIntent found = ReadIntent(sheet, intent);
                            if (found != null)
                            {
                                loose.AttachedEntity = found;
                            }
                        });
                    }
                }
                _attach.InsertRange(0, markAttach);

                foreach (KeyValuePair<string, Dictionary<string, string>> group in _centerlines.All())
                {
                    string prefix = "centerline." + group.Key + ".";
                    Sheet sheet = SheetOf(prefix + "sheet", group.Value);
                    string kind, points;
                    group.Value.TryGetValue("kind", out kind);
                    double[] fixedPoints = group.Value.TryGetValue("points", out points) ? Cm(Numbers(prefix + "points", points, -1)) : new double[0];
                    // A centerline is read with an empty list of geometry intents, only the fixed
                    // points written at save, so it stays where it was put. In Inventor a
                    // centerline is placed on geometry and follows it.
                    sheet.Centerlines.Items.Add(new Centerline(group.Key, (kind ?? "bisector").Trim(), new List<GeometryIntent>(), fixedPoints));
                }
                foreach (KeyValuePair<string, Dictionary<string, string>> group in _holeTables.All())
                {
                    string prefix = "holetable." + group.Key + ".";
                    Sheet sheet = SheetOf(prefix + "sheet", group.Value);
                    DrawingView view = ViewOf(prefix + "view", group.Value, views);
                    string text;
                    double[] at = group.Value.TryGetValue("position", out text) ? Cm(Numbers(prefix + "position", text, 2)) : new double[2];
                    var table = new HoleTable(sheet, group.Key, view, at[0], at[1]);
                    table.Load(group.Value.TryGetValue("circularcuts", out text) && Bool(prefix + "circularcuts", text),
                               group.Value.TryGetValue("centermarks", out text) && Bool(prefix + "centermarks", text));
                    sheet.HoleTables.Items.Add(table);
                }
                foreach (KeyValuePair<string, Dictionary<string, string>> group in _partsLists.All())
                {
                    string prefix = "partslist." + group.Key + ".";
                    Sheet sheet = SheetOf(prefix + "sheet", group.Value);
                    DrawingView view = ViewOf(prefix + "view", group.Value, views);
                    string text;
                    double[] at = group.Value.TryGetValue("position", out text) ? Cm(Numbers(prefix + "position", text, 2)) : new double[2];
                    var list = new PartsList(sheet, group.Key, view, at[0], at[1]);
                    if (group.Value.TryGetValue("style", out text))
                    {
                        list.LoadStyle(_drawing.StylesManager.PartsListStyles.Items.Find(p => p.Name == text.Trim()) ?? new PartsListStyle(text.Trim()));
                    }
                    sheet.PartsLists.Items.Add(list);
                }
                foreach (KeyValuePair<string, Dictionary<string, string>> group in _balloons.All())
                {
                    string prefix = "balloon." + group.Key + ".";
                    Sheet sheet = SheetOf(prefix + "sheet", group.Value);
                    string text, value, intent;
                    double[] at = group.Value.TryGetValue("position", out text) ? Cm(Numbers(prefix + "position", text, 2)) : new double[2];
                    group.Value.TryGetValue("value", out value);
                    var balloon = new Balloon(sheet, group.Key, (value ?? string.Empty).Trim(), at[0], at[1], null);
                    sheet.Balloons.Items.Add(balloon);
                    if (group.Value.TryGetValue("intent", out intent))
                    {
                        _attach.Add(() => balloon.Target = ReadIntent(sheet, intent));
                    }
                }
                foreach (KeyValuePair<string, Dictionary<string, string>> group in _symbols.All())
                {
                    string prefix = "symbol." + group.Key + ".";
                    Sheet sheet = SheetOf(prefix + "sheet", group.Value);
                    string text, name;
                    if (!group.Value.TryGetValue("definition", out name))
                    {
                        throw Bad(prefix + "definition", string.Empty, "a symbol names its definition");
                    }
                    SketchedSymbolDefinition definition = _drawing.SketchedSymbolDefinitions.Items.Find(d => d.Name == name.Trim());
                    if (definition == null)
                    {
                        throw Bad(prefix + "definition", name, "no symboldef." + name.Trim() + ".* lines");
                    }
                    double[] at = group.Value.TryGetValue("position", out text) ? Cm(Numbers(prefix + "position", text, 2)) : new double[2];
                    double rotation = group.Value.TryGetValue("rotation", out text) ? Numbers(prefix + "rotation", text, 1)[0] * Math.PI / 180 : 0;
                    double scale = group.Value.TryGetValue("scale", out text) ? Numbers(prefix + "scale", text, 1)[0] : 1;
                    var prompts = group.Value.Where(v => v.Key.StartsWith("prompt.", StringComparison.Ordinal))
                        .OrderBy(v => Order(v.Key.Substring(7))).Select(v => v.Value).ToList();
                    sheet.SketchedSymbols.Items.Add(new SketchedSymbol(sheet, group.Key, definition, at[0], at[1], rotation, scale, prompts));
                }

                _drawing.PendingAttach.AddRange(_attach);
            }

            private static int Order(string id)
            {
                int number;
                return int.TryParse(id, NumberStyles.Integer, Invariant, out number) ? number : int.MaxValue;
            }

            private DrawingView ViewOf(string key, Dictionary<string, string> values, List<DrawingView> views)
            {
                string id;
                if (!values.TryGetValue("view", out id))
                {
                    throw Bad(key, string.Empty, "a table names its view");
                }
                DrawingView view = views.Find(v => v.Id == id.Trim());
                if (view == null)
                {
                    throw Bad(key, id, "no view of that id");
                }
                return view;
            }
        }

        private sealed partial class Writer
        {
            /// <summary>Sheets, views, sketches, marks, dimensions, notes, centerlines, tables, balloons and symbols.</summary>
            private void ProduceDrawingParts(DrawingDocument drawing)
            {
                if (drawing.BorderMargins != null)
                {
                    Add("border", Nums(Mm(drawing.BorderMargins)));
                }
                if (drawing.TitleBlockSize != null)
                {
                    Add("titleblock", Nums(Mm(drawing.TitleBlockSize)));
                }
                List<PartsListStyle> styles = drawing.StylesManager.PartsListStyles.Items;
                if (styles.Count != 1 || styles[0].Name != "Parts List" || _file.Get("partsliststyle.1") != null)
                {
                    for (int i = 0; i < styles.Count; i++)
                    {
                        Add("partsliststyle." + (i + 1).ToString(Invariant), styles[i].Name);
                    }
                }
                foreach (Sheet sheet in drawing.Sheets.Items)
                {
                    string key = "sheet." + sheet.Id + ".";
                    Add(key + "name", sheet.BaseName);
                    Add(key + "size", SheetSizeText(sheet));
                    if (sheet.AttributeSets.Count > 0)
                    {
                        Add(key + "attributes", string.Join(",", sheet.AttributeSets.Items.Select(a => a.Name)));
                    }
                }
                foreach (Sheet sheet in drawing.Sheets.Items)
                {
                    foreach (DrawingView view in sheet.DrawingViews.Items)
                    {
                        ProduceView(sheet, view);
                    }
                }
                foreach (SketchedSymbolDefinition definition in drawing.SketchedSymbolDefinitions.Items)
                {
                    foreach (BlockItem item in definition.Sketch.Items)
                    {
                        Add("symboldef." + definition.Name + "." + item.Id, BlockText(item));
                    }
                }
                foreach (Sheet sheet in drawing.Sheets.Items)
                {
                    foreach (DrawingSketch sketch in sheet.DrawingViews.Items.SelectMany(v => v.Sketches.Items))
                    {
                        string key = "viewsketch." + sketch.Id;
                        Add(key, sketch.View.Id);
                        foreach (BlockItem item in sketch.Items)
                        {
                            Add(key + "." + item.Id, item.Kind == BlockItemKind.Point
                                ? "point " + Nums(Mm(item.Numbers))
                                : BlockText(item));
                        }
                        for (int i = 0; i < sketch.Constraints.Count; i++)
                        {
                            Add(key + ".constraint." + (i + 1).ToString(Invariant), sketch.Constraints[i]);
                        }
                    }
                }
                foreach (Sheet sheet in drawing.Sheets.Items)
                {
                    foreach (Centermark mark in sheet.Centermarks.Items)
                    {
                        string key = "mark." + mark.Id + ".";
                        Add(key + "sheet", sheet.Id);
                        Point2d at = mark.Position;
                        if (at != null)
                        {
                            Add(key + "position", Num(at.X * 10) + " " + Num(at.Y * 10));
                        }
                        var intent = mark.AttachedEntity as GeometryIntent;
                        if (intent != null && intent.Resolves)
                        {
                            Add(key + "intent", IntentText(intent));
                        }
                    }
                }
                foreach (Sheet sheet in drawing.Sheets.Items)
                {
                    foreach (NoteData note in sheet.DrawingNotes.All().OrderBy(n => Order(n.Id)).ThenBy(n => n.Id, StringComparer.Ordinal))
                    {
                        string key = "note." + note.Id + ".";
                        Add(key + "sheet", sheet.Id);
                        Optional(key + "kind", note.Kind, note.Kind == "general");
                        Add(key + "text", note.Formatted);
                        if (note.Kind == "hole")
                        {
                            Add(key + "value", note.Value);
                        }
                        Add(key + "position", Num(note.X * 10) + " " + Num(note.Y * 10));
                        for (int i = 0; i < note.Attached.Count && i < 2; i++)
                        {
                            if (note.Attached[i].Resolves)
                            {
                                Add(key + (i == 0 ? "attached" : "attached2"), IntentText(note.Attached[i]));
                            }
                        }
                    }
                }
                foreach (Sheet sheet in drawing.Sheets.Items)
                {
                    foreach (DrawingDimension dimension in sheet.DrawingDimensions.Items)
                    {
                        ProduceDimension(sheet, dimension);
                    }
                }
                foreach (Sheet sheet in drawing.Sheets.Items)
                {
                    foreach (Centerline line in sheet.Centerlines.Items)
                    {
                        string key = "centerline." + line.Id + ".";
                        Add(key + "sheet", sheet.Id);
                        Add(key + "kind", line.Kind);
                        Add(key + "points", Nums(Mm(line.Points())));
                    }
                    foreach (HoleTable table in sheet.HoleTables.Items)
                    {
                        string key = "holetable." + table.Id + ".";
                        Add(key + "sheet", sheet.Id);
                        Add(key + "view", table.ParentView.Id);
                        Add(key + "position", Num(table.X * 10) + " " + Num(table.Y * 10));
                        Optional(key + "circularcuts", Bool(table.IncludeCircularCuts), !table.IncludeCircularCuts);
                        Optional(key + "centermarks", Bool(table.IncludeCentermarks), !table.IncludeCentermarks);
                        List<HoleTableRow> rows = table.Rows();
                        for (int i = 0; i < rows.Count; i++)
                        {
                            Add(key + "row." + (i + 1).ToString(Invariant), rows[i].Text);
                        }
                    }
                    foreach (PartsList list in sheet.PartsLists.Items)
                    {
                        string key = "partslist." + list.Id + ".";
                        Add(key + "sheet", sheet.Id);
                        Add(key + "view", list.View.Id);
                        Add(key + "position", Num(list.X * 10) + " " + Num(list.Y * 10));
                        PartsListStyle style = list.Style;
                        Optional(key + "style", style == null ? string.Empty : style.Name, style == null || ReferenceEquals(style, styles.FirstOrDefault()));
                        List<PartsListRow> rows = list.Rows();
                        for (int i = 0; i < rows.Count; i++)
                        {
                            Add(key + "row." + (i + 1).ToString(Invariant), rows[i].Text);
                        }
                    }
                    foreach (Balloon balloon in sheet.Balloons.Items)
                    {
                        string key = "balloon." + balloon.Id + ".";
                        Add(key + "sheet", sheet.Id);
                        Add(key + "position", Num(balloon.X * 10) + " " + Num(balloon.Y * 10));
                        Add(key + "value", balloon.Value);
                        if (balloon.Target != null && balloon.Target.Resolves)
                        {
                            Add(key + "intent", IntentText(balloon.Target));
                        }
                    }
                    foreach (SketchedSymbol symbol in sheet.SketchedSymbols.Items)
                    {
                        string key = "symbol." + symbol.Id + ".";
                        Add(key + "sheet", sheet.Id);
                        Add(key + "definition", symbol.Definition.Name);
                        Add(key + "position", Num(symbol.X * 10) + " " + Num(symbol.Y * 10));
                        Optional(key + "rotation", Num(symbol.Rotation * 180 / Math.PI), symbol.Rotation == 0);
                        Optional(key + "scale", Num(symbol.Scale), symbol.Scale == 1);
                        for (int i = 0; i < symbol.Prompts.Count; i++)
                        {
                            Add(key + "prompt." + (i + 1).ToString(Invariant), symbol.Prompts[i]);
                        }
                    }
                }
            }

            private void ProduceView(Sheet sheet, DrawingView view)
            {
                string key = "view." + view.Id + ".";
                Add(key + "sheet", sheet.Id);
                Add(key + "file", view.Link.ToWrite(_path));
                Add(key + "name", view.Name);
                Optional(key + "kind", view.ViewType == DrawingViewTypeEnum.kSectionDrawingViewType ? "section"
                    : view.ViewType == DrawingViewTypeEnum.kProjectedDrawingViewType ? "projected" : "base",
                    view.ViewType == DrawingViewTypeEnum.kStandardDrawingViewType);
                if (view.ParentView != null)
                {
                    Add(key + "parent", view.ParentView.Id);
                }
                ViewOrientationTypeEnum orientation = Orientations.NameOf(view.Toward, view.Up);
                string text = orientation == ViewOrientationTypeEnum.kArbitraryViewOrientation
                    ? Nums(view.Toward) + " " + Nums(view.Up)
                    : Orientations.Word(orientation);
                Optional(key + "orientation", text, orientation == ViewOrientationTypeEnum.kFrontViewOrientation);
                Add(key + "position", Num(view.Position.X * 10) + " " + Num(view.Position.Y * 10));
                Add(key + "scale", Num(view.Scale));
                Optional(key + "rotation", Num(view.Rotation * 180 / Math.PI), view.Rotation == 0);
                if (view.FixedSize != null)
                {
                    Add(key + "size", Nums(Mm(view.FixedSize)));
                }
                Optional(key + "flat", Bool(view.IsFlatPatternView), !view.IsFlatPatternView);
                // Every style but hidden-line is written as hiddenremoved, which leaves the key
                // out; these are the only two styles this stub reads back. Inventor also has
                // shaded styles.
                Optional(key + "style", view.ViewStyle == DrawingViewStyleEnum.kHiddenLineDrawingViewStyle ? "hidden" : "hiddenremoved",
                    view.ViewStyle == DrawingViewStyleEnum.kHiddenLineRemovedDrawingViewStyle);
                if (view.ShowLabel)
                {
                    Point2d label = view.LabelPosition;
                    Add(key + "label", Num(label.X * 10) + " " + Num(label.Y * 10));
                }
                var section = view as SectionDrawingView;
                if (section != null && section.Cut != null)
                {
                    Add(key + "cut", section.Cut.Id);
                }
                string hidden = string.Join(", ", view.Curves().Where(c => !c.Visible).Select(c => c.Key));
                if (hidden.Length > 0)
                {
                    Add(key + "hidden", hidden);
                }
                if (view.OriginIndicator != null && view.OriginIndicator.Intent.Resolves)
                {
                    Add(key + "origin", IntentText(view.OriginIndicator.Intent));
                    Add(key + "originoffset", Num(view.OriginIndicator.RelativeX * 10) + " " + Num(view.OriginIndicator.RelativeY * 10));
                }
            }

            private void ProduceDimension(Sheet sheet, DrawingDimension dimension)
            {
                string key = "dim." + dimension.Id + ".";
                Add(key + "sheet", sheet.Id);
                string shown = dimension.Label.Shown;
                Optional(key + "text", shown, shown.Length == 0);
                if (dimension.Kind == DimensionKind.Plain)
                {
                    Optional(key + "attached", Bool(dimension.Attached), dimension.Attached);
                    if (dimension.StoredValue.HasValue)
                    {
                        Add(key + "value", Num(dimension.StoredValue.Value * 10));
                    }
                    return;
                }
                Add(key + "type", DimensionWord(dimension.Kind));
                try
                {
                    double value = dimension.ModelValue;
                    Add(key + "value", Num(dimension.Kind == DimensionKind.Angular ? value * 180 / Math.PI : value * 10));
                }
                catch (InvalidOperationException)
                {
                    // A dimension with no value of its own keeps only its text.
                }
                Add(key + "position", Num(dimension.Label.X * 10) + " " + Num(dimension.Label.Y * 10));
                Optional(key + "formatted", dimension.Label.Formatted, dimension.Label.Formatted == "<DimensionValue/>");
                if (dimension.PrecisionSet)
                {
                    Add(key + "precision", dimension.Precision.ToString(Invariant));
                }
                var linear = dimension as LinearGeneralDimension;
                if (linear != null)
                {
                    Optional(key + "arrows", linear.ArrowheadsInside ? "inside" : "outside", linear.ArrowheadsInside);
                }
                if (dimension.Fit.ToleranceType != ToleranceTypeEnum.kDefaultTolerance)
                {
                    Add(key + "tolerance", dimension.Fit.HoleTolerance + "|" + dimension.Fit.ShaftTolerance);
                }
                var ordinate = dimension as OrdinateDimension;
                if (ordinate != null && ordinate.Set != null)
                {
                    Add(key + "set", ordinate.Set.Id);
                    Optional(key + "running", Bool(ordinate.Set.ContinuousRunning), ordinate.Set.ContinuousRunning);
                }
                for (int i = 0; i < dimension.Intents.Count && i < 2; i++)
                {
                    if (dimension.Intents[i].Resolves)
                    {
                        Add(key + "intent" + (i + 1).ToString(Invariant), IntentText(dimension.Intents[i]));
                    }
                }
                Optional(key + "attached", Bool(dimension.Attached), dimension.Attached);
            }

            /// <summary>A numeric id's number (others sort after).</summary>
            private static int Order(string id)
            {
                int number;
                return int.TryParse(id, NumberStyles.Integer, Invariant, out number) ? number : int.MaxValue;
            }

            private static string DimensionWord(DimensionKind kind)
            {
                switch (kind)
                {
                    case DimensionKind.Horizontal: return "horizontal";
                    case DimensionKind.Vertical: return "vertical";
                    case DimensionKind.Aligned: return "aligned";
                    case DimensionKind.Diameter: return "diameter";
                    case DimensionKind.Radius: return "radius";
                    case DimensionKind.Angular: return "angular";
                    case DimensionKind.OrdinateX: return "ordinate-x";
                    default: return "ordinate-y";
                }
            }

            /// <summary>The intent, then " @ x y": where it was on the sheet, mm.</summary>
            private static string IntentText(GeometryIntent intent)
            {
                string text = intent.ToText();
                Point2d at = intent.ReferencePoint();
                return text.StartsWith("sheet ", StringComparison.Ordinal) ? text : text + " @ " + Num(at.X * 10) + " " + Num(at.Y * 10);
            }

            /// <summary>A standard size ("A3"), turned ("A4 landscape") when the sheet stands the other way, else w x h (mm).</summary>
            private static string SheetSizeText(Sheet sheet)
            {
                string text = SizeText(sheet.Size, sheet.Width, sheet.Height);
                double width, height;
                if (Sheet.StandardSize(sheet.Size, out width, out height)
                    && (Math.Abs(width - sheet.Width) > 1e-9 || Math.Abs(height - sheet.Height) > 1e-9))
                {
                    text += sheet.Width >= sheet.Height ? " landscape" : " portrait";
                }
                return text;
            }
        }
    }

    public partial class DrawingDocument
    {
        /// <summary>What a drawing read from a file attaches once its models are open (intents on their curves).</summary>
        internal List<Action> PendingAttach { get; } = new List<Action>();

        internal override void LinksResolved()
        {
            if (PendingAttach.Count == 0)
            {
                return;
            }
            bool dirty = Dirty;
            bool loading = Loading;
            Loading = true;
            try
            {
                foreach (Action attach in PendingAttach)
                {
                    attach();
                }
            }
            finally
            {
                PendingAttach.Clear();
                Loading = loading;
                Dirty = dirty;
            }
        }
    }
}
