/*
 * Reads, writes and lists a document's properties, addressed by property-set name and property
 * name, and finds which document a selected object belongs to. Lookup failures and COM errors
 * become null, false or a shorter list rather than being thrown. ReadAsText and Write share Find,
 * so an unknown set or name reads as null and fails to write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Inventor;
using BrareTro.Ui;

namespace BrareTro.Cad
{
    /// <summary>
    /// One row of the flat listing Enumerate returns. ToString shows the set and the name but not
    /// the value, for example "Summary / Title".
    /// </summary>
    public sealed class DocumentPropertyInfo
    {
        public string PropertySet { get; set; }
        public string PropertyName { get; set; }
        public string CurrentValue { get; set; }

        public override string ToString()
        {
            return PropertySet + " / " + PropertyName;
        }
    }

    public static class DocumentProperties
    {
        public static string ReadAsText(Document document, string propertySet, string propertyName)
        {
            var property = Find(document, propertySet, propertyName);
            if (property == null) { return null; }
            try
            {
                var value = property.Value;
                // A property with no value reads as an empty string, which differs from the null
                // returned when the property cannot be found or read.
                return value == null ? string.Empty : Convert.ToString(value);
            }
            catch (Exception) { return null; }
        }

        public static bool Write(Document document, string propertySet, string propertyName, string value)
        {
            var property = Find(document, propertySet, propertyName);
            if (property == null) { return false; }
            try
            {
                // Null is written as an empty string, and any refusal from the setter is reported
                // as false.
                property.Value = value ?? string.Empty;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static Property Find(Document document, string propertySet, string propertyName)
        {
            if (document == null || string.IsNullOrWhiteSpace(propertySet) || string.IsNullOrWhiteSpace(propertyName))
            {
                return null;
            }
            // A missing set or name, or any error from either indexer, ends as null.
            try { return document.PropertySets[propertySet][propertyName]; }
            catch (Exception) { return null; }
        }

        public static IReadOnlyList<DocumentPropertyInfo> Enumerate(Document document)
        {
            var list = new List<DocumentPropertyInfo>();
            if (document == null) { return list; }
            PropertySets sets;
            try { sets = document.PropertySets; } catch (Exception) { return list; }
            foreach (PropertySet set in sets)
            {
                string setName;
                // A set whose name cannot be read is skipped whole, while a property that fails to
                // read is skipped on its own, so the list may be partial.
                try { setName = set.Name; } catch (Exception) { continue; }
                foreach (Property p in set)
                {
                    try
                    {
                        list.Add(new DocumentPropertyInfo
                        {
                            PropertySet = setName,
                            PropertyName = p.Name,
                            CurrentValue = p.Value == null ? string.Empty : Convert.ToString(p.Value)
                        });
                    }
                    catch (Exception) { }
                }
            }
            // The list is sorted case-insensitively by set and then by property name, so its order
            // does not depend on the order the document returns them in.
            return list
                .OrderBy(p => p.PropertySet, StringComparer.OrdinalIgnoreCase)
                .ThenBy(p => p.PropertyName, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Falls back to the active document only when the selection matches none of the four types
        /// or a lookup throws. A matched definition whose Document is not a Document returns null
        /// without falling back.
        /// </summary>
        public static Document ResolveDocument(object selectedObject, Application application)
        {
            // An assembly row is a component occurrence, not a document, so its
            // definition has to be asked where it points.
            try
            {
                var occurrence = selectedObject as ComponentOccurrence;
                // If the cast fails it throws, and the catch sends the call on to the
                // active-document fallback.
                if (occurrence != null) { return (Document)occurrence.Definition.Document; }

                var part = selectedObject as PartComponentDefinition;
                if (part != null) { return part.Document as Document; }

                var assembly = selectedObject as AssemblyComponentDefinition;
                if (assembly != null) { return assembly.Document as Document; }

                var document = selectedObject as Document;
                if (document != null) { return document; }
            }
            catch (Exception) { }

            try { return application == null ? null : application.ActiveDocument; }
            catch (Exception) { return null; }
        }
    }
}
