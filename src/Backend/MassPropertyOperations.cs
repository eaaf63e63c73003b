/*
 * Reads the mass, volume, surface area and centre of mass of an Inventor part or assembly into a
 * MassInfo. Failures come back as an OperationResult and are not thrown. Get asks
 * ResolveMassProperties for the component definition's MassProperties. It can raise the accuracy
 * first, then copies the values across. MassInfo keeps the values in kilograms and centimetres and
 * derives grams and cubic millimetres from them.
 */
using System;
using BrareTro.Ui;
using Inventor;

namespace BrareTro.Backend
{
    public sealed class MassInfo
    {
        public double MassKg { get; set; }
        public double VolumeCm3 { get; set; }
        public double AreaCm2 { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double CenterZ { get; set; }

        /// <summary>
        /// Multiplying by 1000 turns kilograms into grams, so 0.25 kg gives 250 g.
        /// </summary>
        public double MassGrams { get { return MassKg * 1000.0; } }
        /// <summary>
        /// One cubic centimetre is 1000 cubic millimetres, so 2.5 cm3 gives 2500 mm3.
        /// </summary>
        public double VolumeMm3 { get { return VolumeCm3 * 1000.0; } }

        public override string ToString()
        {
            // Mass has three decimals and volume one, so 0.25 kg and 12 cm3 read as "0.250 kg,
            // 12.0 cm3".
            return MassKg.ToString("F3") + " kg, " + VolumeCm3.ToString("F1") + " cm3";
        }
    }

    public sealed class MassPropertyOperations
    {
        private readonly Application _application;

        public MassPropertyOperations(Application application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            _application = application;
        }

        public OperationResult<MassInfo> Get(Document document, bool highAccuracy = false)
        {
            if (document == null) return OperationResult<MassInfo>.Fail(UiLanguage.T("No document."));

            try
            {
                MassProperties props = ResolveMassProperties(document);
                // Any document that is neither a PartDocument nor an AssemblyDocument yields null
                // and becomes a failed result.
                if (props == null)
                    return OperationResult<MassInfo>.Fail(UiLanguage.T("Mass properties are only available on parts and assemblies."));

                if (highAccuracy)
                {
                    // If setting the accuracy throws, the values are read at whatever accuracy was
                    // already in effect.
                    try { props.Accuracy = MassPropertiesAccuracyEnum.kVeryHighMassPropertiesAccuracy; }
                    catch (Exception) { /* keep the current accuracy */ }
                }

                var info = new MassInfo { MassKg = props.Mass, VolumeCm3 = props.Volume, AreaCm2 = props.Area };
                // The centre of mass has its own try, so if reading it fails, CenterX, CenterY and
                // CenterZ stay 0 while mass, volume and area are still returned.
                try
                {
                    Point center = props.CenterOfMass;
                    info.CenterX = center.X;
                    info.CenterY = center.Y;
                    info.CenterZ = center.Z;
                }
                catch (Exception) { /* centre of mass unavailable — keep zeros */ }

                return OperationResult<MassInfo>.Success(info, "");
            }
            catch (Exception exception)
            {
                // Any other exception, from resolving or reading the properties, becomes a failed
                // result through FromError instead of propagating.
                return OperationResult<MassInfo>.FromError(exception);
            }
        }

        private static MassProperties ResolveMassProperties(Document document)
        {
            PartDocument part = document as PartDocument;
            if (part != null)
                return part.ComponentDefinition.MassProperties;

            AssemblyDocument assembly = document as AssemblyDocument;
            if (assembly != null)
                return assembly.ComponentDefinition.MassProperties;

            return null;
        }
    }
}
