/*
 * Exposes a COM-callable object that lets an outside agent list the shell host and open forms,
 * describe their visible controls as JSON, and drive them by clicking, setting values, scrolling,
 * opening pages and rewriting displayed text. Each public method wraps its work in Run, which
 * moves onto the thread that built the bridge and turns any exception into an
 * {"ok":false,"error":...} reply. Ok and Fail build every reply through the nested JsonOut writer.
 * Windows are picked by ResolveWindow and controls by Find, which walks the tree with the same
 * slash-joined ids that DescribeOne emits, so an id read from DescribeUi can be passed straight to
 * Click, SetValue or ScrollIntoView. Several calls pump messages with DoEvents before replying, so
 * the reported state reflects the finished layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BrareTro.Docking;
using BrareTro.Shell;
using BrareTro.Ui;

namespace BrareTro.DocCapture
{
    /// <summary>
    /// COM surface that lets a documentation agent inspect and drive the shell and its open windows.
    /// Every call runs on the UI thread and answers with a small JSON object.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public sealed class UiBridge
    {
        public const string EnvironmentSwitch = "BRARETRO_DOC_AUTOMATION";

        /// <summary>Optional culture override applied to the UI thread when the bridge is created.</summary>
        public const string CultureSwitch = "BRARETRO_DOC_CULTURE";

        /// <summary>
        /// Cap on the characters of any text reported through Clip; longer text is cut and ends
        /// with an ellipsis.
        /// </summary>
        private const int MaxTextLength = 200;

        private readonly MainShellPanel _shell;
        private readonly DockableWindowManager _windows;
        private readonly Control _uiThread;

        private UiBridge(MainShellPanel shell, DockableWindowManager windows)
        {
            _shell = shell;
            _windows = windows;

            // A handle of our own: it exists only so InvokeRequired has a thread to compare against.
            _uiThread = new Control();
            // CreateControl forces the handle now, on the constructing thread; without a handle
            // InvokeRequired reports false and Invoke cannot marshal, so Run would execute on
            // whatever thread the COM call arrived on.
            _uiThread.CreateControl();

            // Apply the requested culture on the UI thread and as the default for new threads.
            string culture = Environment.GetEnvironmentVariable(CultureSwitch);
            // An unset or empty variable leaves the cultures unchanged. An unknown culture name
            // makes GetCultureInfo throw here, outside Run, so the exception leaves the
            // constructor and CreateIfEnabled.
            if (!string.IsNullOrEmpty(culture))
            {
                CultureInfo chosen = CultureInfo.GetCultureInfo(culture);
                // The constructor runs on the thread that just created the handle, so Run calls
                // the lambda directly; its null result is ignored.
                Run(() =>
                {
                    Thread.CurrentThread.CurrentCulture = chosen;
                    CultureInfo.DefaultThreadCurrentCulture = chosen;
                    return null;
                });
            }
        }

        /// <summary>Returns null when the shell or the window manager is missing.</summary>
        internal static UiBridge CreateIfEnabled(MainShellPanel shell, DockableWindowManager windows)
        {
            // Null comes back only when an argument is missing; no other condition is checked
            // before construction.
            if (shell == null || windows == null)
                return null;
            return new UiBridge(shell, windows);
        }

        // ------------------------------------------------------------------ inspection

        /// <summary>Reports the assembly version.</summary>
        public string Ping()
        {
            // The reply looks like {"ok":true,"version":"..."}, carrying the four-part version of
            // the assembly that defines UiBridge.
            return Run(() => Ok(j => j.Prop("version", typeof(UiBridge).Assembly.GetName().Version.ToString())));
        }

        /// <summary>Every surface the agent may drive: the shell plus each open top-level window, by key.</summary>
        public string ListWindows()
        {
            return Run(() => Ok(j =>
            {
                j.Key("windows").BeginArray();
                // The shell entry comes first and appears only while the host exists; its key
                // "shell" is what ResolveWindow maps back to the host.
                ShellHostControl shell = _shell.Host;
                if (shell != null)
                {
                    j.BeginObject();
                    j.Prop("key", "shell");
                    j.Prop("title", "BrareTro");
                    j.Prop("type", shell.GetType().Name);
                    j.Prop("visible", shell.Visible);
                    j.EndObject();
                }

                // ToList takes a snapshot of OpenForms before iterating. Hidden forms are listed
                // too, although ResolveWindow only matches visible ones.
                foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
                {
                    j.BeginObject();
                    j.Prop("key", FormKey(form));
                    j.Prop("title", form.Text);
                    j.Prop("type", form.GetType().Name);
                    j.Prop("visible", form.Visible);
                    j.Prop("modal", form.Modal);
                    j.EndObject();
                }
                j.EndArray();
            }));
        }

        /// <summary>The form's own name when set, else its type name.</summary>
        private static string FormKey(Form form)
        {
            // Two forms with the same key are told apart only by ResolveWindow taking the last
            // match.
            return string.IsNullOrEmpty(form.Name) ? form.GetType().Name : form.Name;
        }

        /// <summary>"shell" for the shell host, else the form's key.</summary>
        private string KeyOf(Control root)
        {
            // Any root that is not a Form, which from ResolveWindow can only be the shell host,
            // reports as "shell".
            if (!(root is Form form))
                return "shell";
            return FormKey(form);
        }

        /// <summary>Every visible control with its id, text and screen bounds.</summary>
        public string DescribeUi(string window)
        {
            return Run(() =>
            {
                // ResolveWindow returns null for an unknown key and also when the shell host has
                // not been built yet.
                Control root = ResolveWindow(window);
                if (root == null)
                    return Fail("No window '" + window + "'.");

                return Ok(j =>
                {
                    Rectangle bounds = ScreenBounds(root);
                    j.Prop("window", KeyOf(root));
                    j.Prop("title", (root is Form f) ? f.Text : "BrareTro");
                    // Reading Handle creates the window handle if it does not exist yet.
                    j.Prop("hwnd", root.Handle.ToInt64());
                    j.Key("bounds");
                    WriteRect(j, bounds);
                    j.Prop("uiScalePercent", UiScale.Percent);
                    if (ReferenceEquals(root, _shell.Host))
                        j.Prop("activePage", _shell.Host.ActivePageId);

                    // The first clip rectangle is the root's client area in screen coordinates, so
                    // non-client parts such as a form's title bar never count as visible space for
                    // children.
                    Rectangle clip = root.RectangleToScreen(root.ClientRectangle);
                    j.Key("controls").BeginArray();
                    // The index counts every child, hidden ones included, matching Walk so that
                    // "Type#n" ids agree between DescribeUi and Find.
                    int index = 0;
                    foreach (Control child in Children(root))
                        DescribeOne(j, child, "", clip, index++);
                    j.EndArray();
                });
            });
        }

        // ------------------------------------------------------------------ driving

        /// <summary>Opens a catalog page by id, and optionally switches to one of its sub-pages.</summary>
        public string OpenPage(string pageId, string subPageId)
        {
            return Run(() =>
            {
                // The shell window is shown first if it is not visible, so the page call also
                // works while it is hidden; a host that is still null fails the call.
                ShellHostControl host = EnsureShell();
                if (host == null)
                    return Fail("The shell is not built.");
                if (!host.HasPage(pageId))
                    return Fail("No page '" + pageId + "'.");

                host.OpenPage(pageId);
                if (!string.IsNullOrEmpty(subPageId))
                {
                    // Sub-page buttons carry their id in Tag, and the first button whose Tag
                    // equals subPageId ignoring case gets clicked. When none matches, the main
                    // page has already opened but the call still reports failure.
                    Button tab = SubPageButtons(host).FirstOrDefault(b =>
                        string.Equals(b.Tag as string, subPageId, StringComparison.OrdinalIgnoreCase));
                    if (tab == null)
                        return Fail("Page '" + pageId + "' has no sub-page '" + subPageId + "'.");
                    tab.PerformClick();
                }

                // Start the page at the top.
                ScrollToTop(host);
                // DoEvents lets the page switch and the scroll reset be processed before
                // ActivePageId is read for the reply.
                System.Windows.Forms.Application.DoEvents();
                return Ok(j => j.Prop("activePage", host.ActivePageId));
            });
        }

        /// <summary>Rebuilds the pages at the current UI scale.</summary>
        public string ResetPages()
        {
            return Run(() =>
            {
                ShellHostControl host = EnsureShell();
                if (host == null)
                    return Fail("The shell is not built.");
                // ApplyUiScale rebuilds the pages at UiScale's current value; DoEvents lets the
                // rebuilt layout settle before the reply.
                host.ApplyUiScale();
                System.Windows.Forms.Application.DoEvents();
                return Ok(null);
            });
        }

        /// <summary>Collapses the shell panel.</summary>
        public string Collapse()
        {
            return Run(() =>
            {
                ShellHostControl host = EnsureShell();
                if (host == null)
                    return Fail("The shell is not built.");
                // No DoEvents follows, so the reply can return before the collapsed layout has
                // been processed.
                host.Collapse();
                return Ok(null);
            });
        }

        /// <summary>Sets the shell panel's width and reports the resulting width.</summary>
        public string SetShellWidth(int width)
        {
            return Run(() =>
            {
                // The width is set through the window manager under its registration key rather
                // than on the host. It is read back after DoEvents instead of being echoed, so the
                // reply shows the manager's state.
                _windows.SetWidth("braretro.shell.main", width);
                System.Windows.Forms.Application.DoEvents();
                return Ok(j => j.Prop("width", _windows.GetWidth("braretro.shell.main")));
            });
        }

        /// <summary>Queues a click on a named button control. A control id ending in
        /// <c>iconbar:&lt;pageId&gt;</c> names an icon-bar item instead and opens that page.</summary>
        public string Click(string window, string control)
        {
            return Run(() =>
            {
                Control root = ResolveWindow(window);
                if (root == null)
                    return Fail("No window '" + window + "'.");

                // Icon-bar ids come from DescribeOne as ".../iconbar:<pageId>". Any control string
                // containing "iconbar:" takes this path, whatever window was named, as long as
                // that window resolves.
                string iconId = IconBarItemId(control);
                if (iconId != null)
                {
                    // Icon items belong to the shell.
                    ShellHostControl host = _shell.Host;
                    if (host == null || !host.HasPage(iconId))
                        return Fail("No page '" + iconId + "'.");
                    // BeginInvoke posts the work and returns at once, so the reply only says
                    // "queued" and the page opens on a later pass of the message loop.
                    _uiThread.BeginInvoke(new Action(() => host.OpenPage(iconId)));
                    return Ok(j => j.Prop("queued", true));
                }

                Control c = Find(root, control);
                if (c == null)
                    return Fail("No control '" + control + "' in '" + window + "'.");
                if (!c.Enabled)
                    return Fail("'" + control + "' is disabled.");
                // IButtonControl covers Button and any other control that exposes PerformClick;
                // disabled controls were already rejected above.
                if (!(c is IButtonControl buttonControl))
                    return Fail("'" + control + "' is a " + c.GetType().Name + ", not a button.");

                // Posting the click keeps the COM call from waiting on the handler, for instance
                // one that opens a modal form.
                _uiThread.BeginInvoke(new Action(buttonControl.PerformClick));
                return Ok(j => j.Prop("queued", true));
            });
        }

        /// <summary>
        /// Sets a control's value through its own public API or, for text boxes, its text.
        /// </summary>
        /// <remarks>
        /// List controls match by displayed text (case-insensitive) and then by "#&lt;index&gt;".
        /// </remarks>
        public string SetValue(string window, string control, string value)
        {
            return Run(() =>
            {
                Control root = ResolveWindow(window);
                if (root == null)
                    return Fail("No window '" + window + "'.");

                Control target = Find(root, control);
                if (target == null)
                    return Fail("No control '" + control + "' in '" + window + "'.");

                // A null value becomes the empty string, so it clears a text box and ParseBool
                // reads it as false.
                string error = Assign(target, value ?? string.Empty);
                if (error != null)
                    return Fail(error);
                System.Windows.Forms.Application.DoEvents();
                // Text is read back after DoEvents and clipped the same way as in DescribeUi; it
                // is whatever the control's Text property holds after the change.
                return Ok(j => j.Prop("text", Clip(target.Text)));
            });
        }

        /// <summary>Scrolls the nearest auto-scroll container so <paramref name="control"/> is in view.</summary>
        public string ScrollIntoView(string window, string control)
        {
            return Run(() =>
            {
                Control root = ResolveWindow(window);
                if (root == null)
                    return Fail("No window '" + window + "'.");
                Control target = Find(root, control);
                if (target == null)
                    return Fail("No control '" + control + "' in '" + window + "'.");

                // The walk goes outward from the direct parent, and only the nearest AutoScroll
                // ancestor scrolls; outer scrollable containers are left as they are.
                for (Control parent = target.Parent; parent != null; parent = parent.Parent)
                {
                    if (parent is ScrollableControl scrollable && scrollable.AutoScroll)
                    {
                        scrollable.ScrollControlIntoView(target);
                        System.Windows.Forms.Application.DoEvents();
                        // A successful scroll replies with a bare ok; only the fallback below adds
                        // a scrolled field.
                        return Ok(null);
                    }
                }
                // When no ancestor scrolls, the call still succeeds but reports scrolled false, so
                // the agent can tell that nothing moved.
                return Ok(j => j.Prop("scrolled", false));
            });
        }

        /// <summary>Replaces every occurrence of <paramref name="find"/> with <paramref name="replace"/> in the
        /// window's displayed text, then masks the licence identifiers with fixed stand-ins.</summary>
        public string Tidy(string window, string find, string replace)
        {
            return Run(() =>
            {
                Control root = ResolveWindow(window);
                if (root == null)
                    return Fail("No window '" + window + "'.");

                // The count is of changed controls, grid cells and list sub-items across the find
                // pass and every mask pass, not of single occurrences: a label reading "a a" with
                // find "a" adds one.
                int replaced = 0;
                TidyTree(root, find ?? string.Empty, replace ?? string.Empty, ref replaced);
                // Masks run after the caller's replacement, so text the caller just inserted is
                // also masked if it contains an identifier.
                foreach (KeyValuePair<string, string> mask in LicenceMasks())
                    TidyTree(root, mask.Key, mask.Value, ref replaced);
                return Ok(j => j.Prop("replaced", replaced));
            });
        }

        /// <summary>The current licence identifiers paired with their stand-ins.</summary>
        /// <remarks>
        /// Values shorter than three characters are skipped.
        /// </remarks>
        private static List<KeyValuePair<string, string>> LicenceMasks()
        {
            List<KeyValuePair<string, string>> masks = new List<KeyValuePair<string, string>>();
            // With no current licence status the list is empty and Tidy runs only the caller's
            // replacement.
            Licensing.LicenceStatus status = Licensing.LicenceGate.Current;
            if (status == null)
                return masks;

            // The trimmed value is what gets searched for, so spaces around a stored value do not
            // prevent a match.
            Action<string, string> add = (real, stand) =>
            {
                if (!string.IsNullOrWhiteSpace(real) && real.Trim().Length >= 3)
                    masks.Add(new KeyValuePair<string, string>(real.Trim(), stand));
            };

            // The status and envelope machine codes may both be added, even as the same text
            // twice; the second pass then finds nothing left, because the first pass already
            // replaced every occurrence.
            add(status.MachineCode, "INV-XXXX-XXXX-XXXX");
            Licensing.LicenceEnvelope envelope = status.Envelope;
            if (envelope != null)
            {
                add(envelope.MachineCode, "INV-XXXX-XXXX-XXXX");
                add(envelope.Company, "Demo Engineering");
                add(envelope.Email, "alex@example.com");
                add(envelope.Fullname, "Alex Demo");
                add(envelope.Phone, "+00 000 000 00 00");
            }
            return masks;
        }

        /// <summary>Replaces text in the control, grid cells and list items, then recurses into the children.
        /// Editable text boxes are left alone.</summary>
        private static void TidyTree(Control c, string find, string replace, ref int replaced)
        {
            // An empty find turns off all text matching in this call, although grids still have
            // their selection cleared and children are still visited.
            bool replacing = find.Length > 0;

            // Editable text boxes keep their text. Read-only ones, and every other control, have
            // their Text rewritten when it contains find in any case.
            if (replacing && !(c is TextBoxBase t && !t.ReadOnly)
                && c.Text.IndexOf(find, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                c.Text = ReplaceIgnoringCase(c.Text, find, replace);
                replaced++;
            }

            if (c is DataGridView grid)
            {
                foreach (DataGridViewRow row in grid.Rows)
                    foreach (DataGridViewCell cell in row.Cells)
                    {
                        // Only string cell values are touched; cells holding numbers, dates or
                        // null are skipped.
                        if (!(cell.Value is string value) || !replacing || value.IndexOf(find, StringComparison.OrdinalIgnoreCase) < 0)
                            continue;
                        cell.Value = ReplaceIgnoringCase(value, find, replace);
                        replaced++;
                    }

                // Selection is cleared on every grid reached, whether or not any cell changed.
                grid.ClearSelection();
            }
            else if (c is ListView list && replacing)
            {
                foreach (ListViewItem item in list.Items)
                    foreach (ListViewItem.ListViewSubItem sub in item.SubItems)
                        if (sub.Text.IndexOf(find, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            sub.Text = ReplaceIgnoringCase(sub.Text, find, replace);
                            replaced++;
                        }
            }

            // Recursion covers c.Controls directly, so hidden children are rewritten too, unlike
            // the visible-only Walk.
            foreach (Control child in c.Controls)
                TidyTree(child, find, replace, ref replaced);
        }

        /// <summary>Case-INsensitive replacement, which string.Replace is not.</summary>
        private static string ReplaceIgnoringCase(string text, string find, string replace)
        {
            // Example: "Hello HELLO" with find "hello" and replace "X" matches at 0 and 6 and
            // gives "X X". Find must not be empty: IndexOf would then return start every time and
            // start would never advance.
            StringBuilder sb = new StringBuilder();
            int start = 0;
            int at;
            while ((at = text.IndexOf(find, start, StringComparison.OrdinalIgnoreCase)) >= 0)
            {
                sb.Append(text, start, at - start).Append(replace);
                // The search resumes after the match, so inserted text is never rescanned:
                // replacing "a" with "aa" in "a" gives "aa" once.
                start = at + find.Length;
            }
            // The tail after the last match is appended, or the whole text when nothing matched.
            return sb.Append(text, start, text.Length - start).ToString();
        }

        // ------------------------------------------------------------------ lifecycle of captured forms

        /// <summary>Closes a form with a Cancel result.</summary>
        public string CloseWindow(string window)
        {
            return Run(() =>
            {
                Control root = ResolveWindow(window);
                // The shell host and unknown keys both fail here, since only a Form can be closed.
                if (!(root is Form form))
                    return Fail("No form '" + window + "'.");
                // With DialogResult set before Close, a form shown through ShowDialog returns
                // Cancel to its caller.
                form.DialogResult = DialogResult.Cancel;
                form.Close();
                return Ok(null);
            });
        }

        // ------------------------------------------------------------------ plumbing

        private ShellHostControl EnsureShell()
        {
            // TryShow's result is not checked; a host that is still missing reaches callers as
            // null.
            if (!_windows.IsVisible("braretro.shell.main"))
                _windows.TryShow("braretro.shell.main");
            return _shell.Host;
        }

        /// <summary>
        /// Every auto-scroll descendant is reset to its origin; the root passed in is not reset
        /// itself, only its children and everything below them.
        /// </summary>
        private static void ScrollToTop(Control root)
        {
            foreach (Control child in root.Controls)
            {
                if (child is ScrollableControl scrollable && scrollable.AutoScroll)
                    scrollable.AutoScrollPosition = Point.Empty;
                ScrollToTop(child);
            }
        }

        /// <summary>null or "shell" → the shell; "active" → the last visible form; otherwise a key or title.</summary>
        private Control ResolveWindow(string window)
        {
            // Null, empty or whitespace-only keys select the shell host, like "shell" in any case.
            string key = (window ?? string.Empty).Trim();
            if (key.Length == 0 || key.Equals("shell", StringComparison.OrdinalIgnoreCase))
                return _shell.Host;

            // Only visible forms qualify; LastOrDefault below takes the last match in OpenForms
            // order.
            List<Form> forms = System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList();
            if (key.Equals("active", StringComparison.OrdinalIgnoreCase))
                return (Control)forms.LastOrDefault() ?? _shell.Host;

            // Keys are checked across all forms before any title is tried, so a form whose key
            // matches wins over another whose title matches.
            return forms.LastOrDefault(f => string.Equals(FormKey(f), key, StringComparison.OrdinalIgnoreCase))
                ?? forms.LastOrDefault(f => string.Equals(f.Text, key, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Every child control, hidden ones included.</summary>
        private static IEnumerable<Control> Children(Control parent)
        {
            return parent.Controls.Cast<Control>();
        }

        /// <summary>The buttons of the shell host's first sub-page strip.</summary>
        private static IEnumerable<Button> SubPageButtons(ShellHostControl host)
        {
            // The strip is found by its shape, a top-docked Panel placed directly in the host, not
            // by its name.
            Panel strip = host.Controls.OfType<Panel>().FirstOrDefault(IsSubPageStrip);
            if (strip != null)
                return strip.Controls.OfType<Button>();
            return Enumerable.Empty<Button>();
        }

        private static bool IsSubPageStrip(Control c)
        {
            return c is Panel && c.Dock == DockStyle.Top && c.Parent is ShellHostControl;
        }

        /// <summary>The control's own name, or a stable role for the standard shell panels ("iconBar",
        /// "subPageStrip", "content", "subpage:&lt;id&gt;"), else "Type#index".</summary>
        private static string NameOf(Control c, int index)
        {
            // An explicit Name always wins, so a named shell panel keeps its own name instead of a
            // role.
            if (!string.IsNullOrEmpty(c.Name))
                return c.Name;
            if (c is VerticalIconBar)
                return "iconBar";
            if (IsSubPageStrip(c))
                return "subPageStrip";
            if (c is Panel && c.Dock == DockStyle.Fill && c.Parent is ShellHostControl)
                return "content";
            // "subpage:<id>" comes from the same Tag that OpenPage matches against.
            if (c is Button && c.Parent != null && IsSubPageStrip(c.Parent) && c.Tag is string subPageId)
                return "subpage:" + subPageId;
            // Example: the third unnamed Label among its parent's children, hidden siblings
            // counted, becomes "Label#2"; the invariant culture keeps the digits plain.
            return c.GetType().Name + "#" + index.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>"...iconbar:&lt;pageId&gt;" → "&lt;pageId&gt;" (the last segment: ids carry the full path).</summary>
        private static string IconBarItemId(string control)
        {
            if (control == null)
                return null;
            // LastIndexOf takes the last segment, so "shell/iconBar/iconbar:reports" yields
            // "reports", and a string ending in "iconbar:" yields an empty id.
            int at = control.LastIndexOf("iconbar:", StringComparison.OrdinalIgnoreCase);
            return at >= 0 ? control.Substring(at + "iconbar:".Length) : null;
        }

        /// <summary>Exact id > unique name > ambiguous(null). Matching is case-insensitive.</summary>
        private static Control Find(Control root, string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;

            Control byId = null;
            List<Control> byName = new List<Control>();
            // Ids are full paths such as "content/Panel#0/okButton", and names are the last
            // segment. A key equal to an id counts as an id match even when it is also a name.
            // When several ids equal the key, as with siblings sharing a Name, the last one
            // visited wins.
            Walk(root, "", (control, id, name) =>
            {
                if (string.Equals(id, key, StringComparison.OrdinalIgnoreCase))
                    byId = control;
                else if (string.Equals(name, key, StringComparison.OrdinalIgnoreCase))
                    byName.Add(control);
            });

            // Example: two visible controls named "Save" and no id match give null, so callers
            // answer "No control".
            return byId ?? (byName.Count == 1 ? byName[0] : null);
        }

        private static void Walk(Control parent, string prefix, Action<Control, string, string> visit)
        {
            int index = 0;
            foreach (Control child in Children(parent))
            {
                // NameOf runs before the visibility test, so hidden siblings still use up an index
                // and ids stay in step with DescribeOne.
                string name = NameOf(child, index++);
                if (!child.Visible)
                    continue;
                string id = prefix.Length == 0 ? name : prefix + "/" + name;
                // Parents are visited before their children, and a hidden control skips its whole
                // subtree. Unlike DescribeOne, nothing is left out for being scrolled or clipped
                // out of view, so Find can reach controls that DescribeUi did not list.
                visit(child, id, name);
                Walk(child, id, visit);
            }
        }

        /// <summary>Bounds in screen coordinates.</summary>
        private static Rectangle ScreenBounds(Control c)
        {
            // A top-level Form's Bounds are already in screen coordinates, while a child's Bounds
            // are relative to its parent's client area, hence the conversion through the parent.
            if (c is Form)
                return c.Bounds;
            if (c.Parent == null)
                return c.RectangleToScreen(c.ClientRectangle);
            return c.Parent.RectangleToScreen(c.Bounds);
        }

        private static void DescribeOne(JsonOut j, Control c, string prefix, Rectangle visible, int index)
        {
            if (!c.Visible)
                return;

            string name = NameOf(c, index);
            string id = prefix.Length == 0 ? name : prefix + "/" + name;
            Rectangle bounds = ScreenBounds(c);
            // Example: a 100×30 button at screen (50,500) inside a clip ending at y=510 keeps a
            // 100×10 visible part. A control entirely outside the clip gives an empty
            // intersection, and neither it nor its subtree is written.
            Rectangle onScreen = Rectangle.Intersect(bounds, visible);
            if (onScreen.Width <= 0 || onScreen.Height <= 0)
                return;

            j.BeginObject();
            j.Prop("id", id);
            j.Prop("name", name);
            j.Prop("type", c.GetType().Name);
            j.Prop("text", Clip(TextOf(c)));
            j.Prop("enabled", c.Enabled);
            j.Prop("visible", true);
            j.Key("bounds");
            WriteRect(j, bounds);
            // visibleBounds is written only when part of the control is clipped.
            if (onScreen != bounds)
            {
                j.Key("visibleBounds");
                WriteRect(j, onScreen);
            }
            WriteExtras(j, c);
            j.EndObject();

            // Icon-bar items are drawn, not controls — emit them as addressable entries.
            if (c is VerticalIconBar bar)
                foreach (Tuple<string, string, Rectangle> item in bar.GetItemLayout())
                {
                    // GetItemLayout gives rectangles in the bar's client coordinates. Each entry's
                    // id is the bar's id plus "/iconbar:<pageId>", the form that Click recognises.
                    Rectangle itemBounds = bar.RectangleToScreen(item.Item3);
                    j.BeginObject();
                    j.Prop("id", id + "/iconbar:" + item.Item1);
                    j.Prop("name", "iconbar:" + item.Item1);
                    j.Prop("type", "IconBarItem");
                    j.Prop("text", Clip(item.Item2));
                    j.Prop("enabled", true);
                    j.Prop("visible", true);
                    j.Prop("selected", string.Equals(bar.SelectedId, item.Item1, StringComparison.OrdinalIgnoreCase));
                    j.Key("bounds");
                    WriteRect(j, itemBounds);
                    j.EndObject();
                }

            // Children are clipped to both this control's client area and its own visible part, so
            // the visible region can only shrink at each level.
            Rectangle childClip = Rectangle.Intersect(c.RectangleToScreen(c.ClientRectangle), onScreen);
            int childIndex = 0;
            foreach (Control child in Children(c))
                DescribeOne(j, child, id, childClip, childIndex++);
        }

        private static string TextOf(Control c)
        {
            // Plain TextBoxes using a password character report "••••" instead of their text;
            // other TextBoxBase types such as RichTextBox report their text, and non-text controls
            // report Text.
            if (c is TextBoxBase t && !(t is TextBox plain && (plain.UseSystemPasswordChar || plain.PasswordChar != '\0')))
                return t.Text;
            return c is TextBoxBase ? "••••" : c.Text;
        }

        /// <summary>
        /// Adds state for specific control types: checked for check boxes and radio buttons, the
        /// row count for grids and list views, and the selected tab's Name for tab controls.
        /// </summary>
        private static void WriteExtras(JsonOut j, Control c)
        {
            if (c is CheckBox cb)
                j.Prop("checked", cb.Checked);
            if (c is RadioButton rb)
                j.Prop("checked", rb.Checked);
            if (c is DataGridView grid)
                j.Prop("rows", grid.Rows.Count);
            if (c is ListView list)
                j.Prop("rows", list.Items.Count);
            if (c is TabControl tabs && tabs.SelectedTab != null)
                j.Prop("selectedTab", tabs.SelectedTab.Name);
        }

        private static void WriteRect(JsonOut j, Rectangle r)
        {
            j.BeginObject();
            j.Prop("x", r.X);
            j.Prop("y", r.Y);
            j.Prop("w", r.Width);
            j.Prop("h", r.Height);
            j.EndObject();
        }

        private static string Clip(string text)
        {
            if (text == null)
                return string.Empty;
            // Example: a 250-character text becomes its first 200 characters plus "…", 201
            // characters in all.
            return text.Length <= MaxTextLength ? text : text.Substring(0, MaxTextLength) + "…";
        }

        // ------------------------------------------------------------------ value setting

        private static string Assign(Control c, string value)
        {
            // Each branch sets the same property a user would change, so the control's own change
            // events fire as usual. TextBoxBase covers TextBox and RichTextBox, read-only ones
            // included.
            switch (c)
            {
                case CheckBox cb:
                    cb.Checked = ParseBool(value);
                    return null;
                case RadioButton rb:
                    rb.Checked = ParseBool(value);
                    return null;
                case NumericUpDown num:
                    decimal number;
                    if (!decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
                        return "'" + value + "' is not a number.";
                    // Out-of-range numbers are clamped, not rejected: with Minimum 0 and Maximum
                    // 100, "250" sets 100. Parsing uses the invariant culture, so the decimal
                    // separator is '.'.
                    num.Value = Math.Max(num.Minimum, Math.Min(num.Maximum, number));
                    return null;
                case ComboBox combo:
                {
                    int index = IndexOfItem(combo.Items.Cast<object>(), value, combo.GetItemText);
                    if (index >= 0)
                        combo.SelectedIndex = index;
                    else if (combo.DropDownStyle != ComboBoxStyle.DropDownList)
                        combo.Text = value;
                    else
                        return "'" + value + "' is not an item of the list.";
                    return null;
                }
                case ListBox box:
                {
                    int index = IndexOfItem(box.Items.Cast<object>(), value, box.GetItemText);
                    if (index < 0)
                        return "'" + value + "' is not an item of the list.";
                    box.SelectedIndex = index;
                    return null;
                }
                case ListView view:
                {
                    int index = IndexOfItem(view.Items.Cast<object>(), value, o => ((ListViewItem)o).Text);
                    if (index < 0)
                        return "'" + value + "' is not an item of the list.";
                    // The view ends with exactly this one item selected; it also gets focus and is
                    // scrolled into view.
                    view.SelectedItems.Clear();
                    ListViewItem item = view.Items[index];
                    item.Selected = true;
                    item.Focused = true;
                    item.EnsureVisible();
                    return null;
                }
                case TabControl tabs:
                {
                    // On each page Name is compared before Text, and the first page matching
                    // either one is selected.
                    TabPage page = tabs.TabPages.Cast<TabPage>().FirstOrDefault(p =>
                        string.Equals(p.Name, value, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(p.Text, value, StringComparison.OrdinalIgnoreCase));
                    if (page == null)
                        return "No tab '" + value + "'.";
                    tabs.SelectedTab = page;
                    return null;
                }
                case TextBoxBase _:
                    c.Text = value;
                    return null;
                default:
                    return "Cannot set a value on a " + c.GetType().Name + ".";
            }
        }

        /// <summary>Matches by displayed text first, then by index ("#2").</summary>
        private static int IndexOfItem(IEnumerable<object> items, string value, Func<object, string> textOf)
        {
            // Example: with items "Red", "Green", "Blue", "green" returns 1. "#2" returns 2 unless
            // an item's text is literally "#2". "#3" returns -1, because index equals the item
            // count 3 after the loop.
            int index = 0;
            foreach (object item in items)
            {
                if (string.Equals(textOf(item), value, StringComparison.OrdinalIgnoreCase))
                    return index;
                index++;
            }

            if (value.StartsWith("#", StringComparison.Ordinal) &&
                int.TryParse(value.Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out int asIndex) &&
                asIndex >= 0 && asIndex < index)
                return asIndex;
            return -1;
        }

        private static bool ParseBool(string value)
        {
            // Only "1", and "true" in any case, count as true; "yes", "0" and the empty string all
            // give false.
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Runs a call on the UI thread (marshalling when needed) and turns any exception into an
        /// error object.</summary>
        private string Run(Func<string> body)
        {
            try
            {
                // Invoke blocks the calling thread until the body has run on the UI thread; an
                // exception thrown inside the body comes back through Invoke and is caught below.
                return _uiThread.InvokeRequired ? (string)_uiThread.Invoke(body) : body();
            }
            catch (Exception ex)
            {
                // The reply reads like {"ok":false,"error":"ArgumentException: ..."}.
                return Fail(ex.GetType().Name + ": " + ex.Message);
            }
        }

        private static string Ok(Action<JsonOut> write)
        {
            // Every reply begins with "ok"; a null write produces just {"ok":true}.
            JsonOut j = new JsonOut();
            j.BeginObject();
            j.Prop("ok", true);
            write?.Invoke(j);
            j.EndObject();
            return j.ToString();
        }

        private static string Fail(string error)
        {
            JsonOut j = new JsonOut();
            j.BeginObject();
            j.Prop("ok", false);
            j.Prop("error", error);
            j.EndObject();
            return j.ToString();
        }

        /// <summary>Minimal JSON writer.</summary>
        private sealed class JsonOut
        {
            private readonly StringBuilder _sb = new StringBuilder();
            /// <summary>
            /// Set after any complete value, this tells the next key or array element to write a
            /// comma first.
            /// </summary>
            private bool _needComma;

            /// <summary>
            /// Trace for Ok with one extra member: BeginObject writes "{", Prop("ok",true) writes
            /// "ok":true and sets the flag, Prop("x",1) writes ,"x":1, and EndObject closes it,
            /// giving {"ok":true,"x":1}.
            /// </summary>
            public JsonOut BeginObject() { Value(); _sb.Append('{'); _needComma = false; return this; }
            public JsonOut EndObject() { _sb.Append('}'); _needComma = true; return this; }
            public JsonOut BeginArray() { Value(); _sb.Append('['); _needComma = false; return this; }
            public JsonOut EndArray() { _sb.Append(']'); _needComma = true; return this; }

            /// <summary>
            /// Key clears the flag so the value that follows gets no comma; the Value() call inside
            /// Prop then adds nothing.
            /// </summary>
            public JsonOut Key(string key)
            {
                if (_needComma) _sb.Append(',');
                String(key);
                _sb.Append(':');
                _needComma = false;
                return this;
            }

            /// <summary>
            /// Prop writes only object members; elements of an array are written with BeginObject,
            /// whose Value() call puts the comma between them.
            /// </summary>
            public void Prop(string key, string value) { Key(key); Value(); if (value == null) _sb.Append("null"); else String(value); _needComma = true; }
            public void Prop(string key, bool value) { Key(key); Value(); _sb.Append(value ? "true" : "false"); _needComma = true; }
            /// <summary>
            /// int arguments widen to long, so counts and coordinates use this overload.
            /// </summary>
            public void Prop(string key, long value) { Key(key); Value(); _sb.Append(value.ToString(CultureInfo.InvariantCulture)); _needComma = true; }

            private void Value() { if (_needComma) _sb.Append(','); _needComma = false; }

            private void String(string s)
            {
                _sb.Append('"');
                foreach (char c in s)
                {
                    switch (c)
                    {
                        case '"': _sb.Append("\\\""); break;
                        case '\\': _sb.Append("\\\\"); break;
                        case '\n': _sb.Append("\\n"); break;
                        case '\r': _sb.Append("\\r"); break;
                        case '\t': _sb.Append("\\t"); break;
                        default:
                            if (c < ' ')
                                _sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                            else
                                _sb.Append(c);
                            break;
                    }
                }
                _sb.Append('"');
            }

            public override string ToString() { return _sb.ToString(); }
        }
    }
}
