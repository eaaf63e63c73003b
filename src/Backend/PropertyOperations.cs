/*
 * Reads and writes document iProperties through DocumentProperties. It turns that helper's null or
 * false returns into OperationResult failures, with a localized message naming the set and the
 * property. Each named accessor is a fixed pair of set constant and property name passed to Read
 * or Write, so every lookup takes the same path. FileNameMatchesPartNumber builds on PartNumber
 * and compares its value with the document's file name.
 */
using System;
using System.Collections.Generic;
using BrareTro.Cad;
using BrareTro.Diagnostics;
using BrareTro.Ui;

namespace BrareTro.Backend
{
    /// <summary>
    /// iProperties on a document: reading and writing any property by set and name, plus
    /// accessors for the common Design Tracking and Summary Information values.
    /// </summary>
    public sealed class PropertyOperations
    {
        /// <summary>
        /// These set identifiers are passed as the propertySet argument; the accessors below use
        /// only the Summary Information and Design Tracking ones.
        /// </summary>
        public const string SummaryInformation = "{F29F85E0-4FF9-1068-AB91-08002B27B3D9}";
        public const string DocumentSummaryInformation = "{D5CDD502-2E9C-101B-9397-08002B2CF9AE}";
        public const string DesignTrackingProperties = "{32853F0F-3444-11D1-9E93-0060B03C1CA6}";

        private readonly Inventor.Application _application;

        public PropertyOperations(Inventor.Application application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            _application = application;
        }

        public OperationResult<string> Read(Inventor.Document document, string propertySet, string propertyName)
        {
            // Only a null from ReadAsText counts as missing, so an empty string is returned as a
            // success.
            string value = DocumentProperties.ReadAsText(document, propertySet, propertyName);
            return value == null
                ? OperationResult<string>.Fail(UiLanguage.F("Property not found: {0} / {1}", propertySet, propertyName))
                : OperationResult<string>.Success(value);
        }

        public OperationResult Write(Inventor.Document document, string propertySet, string propertyName, string value)
        {
            // A false return from DocumentProperties.Write is the only failure this method
            // reports; it catches no exception from that call.
            if (!DocumentProperties.Write(document, propertySet, propertyName, value))
                return OperationResult.Fail(UiLanguage.F("Could not write {0} / {1} (missing or read-only).", propertySet, propertyName));
            return OperationResult.Success();
        }

        // Every property the document carries, with its set and type.
        public IReadOnlyList<DocumentPropertyInfo> All(Inventor.Document document)
        {
            return DocumentProperties.Enumerate(document);
        }

        // ----- Convenience accessors for common iProperties -----

        public OperationResult<string> PartNumber(Inventor.Document document)
        {
            return Read(document, DesignTrackingProperties, "Part Number");
        }

        /// <summary>
        /// Only Part Number and Description have setters here; the other accessors only read.
        /// </summary>
        public OperationResult SetPartNumber(Inventor.Document document, string value)
        {
            return Write(document, DesignTrackingProperties, "Part Number", value);
        }

        public OperationResult<string> Description(Inventor.Document document)
        {
            return Read(document, DesignTrackingProperties, "Description");
        }

        public OperationResult SetDescription(Inventor.Document document, string value)
        {
            return Write(document, DesignTrackingProperties, "Description", value);
        }

        public OperationResult<string> Material(Inventor.Document document)
        {
            return Read(document, DesignTrackingProperties, "Material");
        }

        public OperationResult<string> Designer(Inventor.Document document)
        {
            return Read(document, DesignTrackingProperties, "Designer");
        }

        public OperationResult<string> Author(Inventor.Document document)
        {
            return Read(document, SummaryInformation, "Author");
        }

        public OperationResult<string> ProjectTitle(Inventor.Document document)
        {
            return Read(document, SummaryInformation, "Title");
        }

        // True when the part number corresponds to the file name.
        public OperationResult<bool> FileNameMatchesPartNumber(Inventor.Document document)
        {
            if (document == null) return OperationResult<bool>.Fail(UiLanguage.T("No document."));
            // Exceptions, such as one from reading FullFileName, are returned through FromError
            // instead of escaping.
            try
            {
                OperationResult<string> number = PartNumber(document);
                // A failed part number read passes its own message through, so a missing property
                // is reported as "Property not found" rather than as false.
                if (number.Failed) return OperationResult<bool>.Fail(number.Message);

                // Only the file name without folder or extension is compared, ignoring case: for
                // C:\Parts\ab-100.ipt with part number AB-100 the result is true.
                string name = System.IO.Path.GetFileNameWithoutExtension(document.FullFileName);
                return OperationResult<bool>.Success(
                    string.Equals(name, number.Value, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex) { return OperationResult<bool>.FromError(ex); }
        }
    }
}
