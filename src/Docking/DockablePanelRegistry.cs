/*
 * Keeps the set of dockable panels in two forms: a dictionary by id for lookup and a list so
 * enumeration follows registration order. Ids must be unique, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareTro.Docking
{
    public sealed class DockablePanelRegistry
    {
        private readonly List<IDockablePanel> _panels = new List<IDockablePanel>();
        /// <summary>
        /// Ids compare case-insensitively, so registering "Tree" after "tree" fails as a duplicate,
        /// and either spelling finds the panel.
        /// </summary>
        private readonly Dictionary<string, IDockablePanel> _byId =
            new Dictionary<string, IDockablePanel>(StringComparer.OrdinalIgnoreCase);

        public DockablePanelRegistry Register(IDockablePanel panel)
        {
            if (panel == null)
                throw new ArgumentNullException("panel");

            if (string.IsNullOrWhiteSpace(panel.PanelId))
                throw new ArgumentException("Panel kimliği (PanelId) boş olamaz.", "panel");

            if (_byId.ContainsKey(panel.PanelId))
                throw new ArgumentException(
                    "Bu panel kimliği zaten kayıtlı: '" + panel.PanelId +
                    "'. Her panelin benzersiz bir PanelId'si olmalıdır.",
                    "panel");

            // Both collections change only after every check has passed, so a rejected panel
            // leaves the registry unchanged.
            _byId.Add(panel.PanelId, panel);
            _panels.Add(panel);
            // Returning the registry lets Register calls be chained.
            return this;
        }

        /// <summary>
        /// Kayıt edildiği sırayla (ekleme sırasıyla) tüm panellerin snapshot'ı.
        /// </summary>
        public IReadOnlyList<IDockablePanel> GetAll()
        {
            return _panels.ToList();
        }

        public IDockablePanel GetById(string panelId)
        {
            // Null or blank ids return null instead of reaching the dictionary, which would reject
            // a null key.
            if (string.IsNullOrWhiteSpace(panelId))
                return null;

            IDockablePanel panel;
            return _byId.TryGetValue(panelId, out panel) ? panel : null;
        }

        public bool Contains(string panelId)
        {
            return GetById(panelId) != null;
        }

        public int Count
        {
            get { return _panels.Count; }
        }
    }
}
