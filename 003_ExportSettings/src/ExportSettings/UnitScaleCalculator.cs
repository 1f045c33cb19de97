/*
 * Computes multiplicative scale factors between the active Navisworks document's length unit,
 * metres, centimetres and the unit string held in the shared common settings. Each public method
 * reads its inputs fresh through small static helpers that fetch the active document, its Units
 * value, the settings object and resource strings looked up by numeric id. The document unit is
 * mapped by a switch on Units, and the settings unit by comparing its string against resource
 * strings in a fixed order; ResolveUnitScale multiplies the two results. Every public method
 * writes its result into the single unitScale field before returning it, so that field holds only
 * the most recent call's answer.
 */
using Autodesk.Navisworks.Api;
using ProductSettings;
using ResourceStrings;
using System.Runtime.CompilerServices;

namespace ExportSettings
{
    internal class UnitScaleCalculator
    {
        /// <summary>
        /// Starts at 1.0 and is overwritten by every public method. Only ResolveUnitScale reads it
        /// back, within the same call, to combine the document factor with the settings factor.
        /// </summary>
        private double unitScale;

        // Scale from the active document's unit to the unit chosen in the settings.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public double ResolveUnitScale()
        {
            // The document and its unit are fetched again on each call, so a change of active
            // document or of its units between calls is picked up.
            switch (GetDocumentUnits(GetActiveDocument()))
            {
                case Units.Meters:
                    this.unitScale = 1.0;
                    break;
                case Units.Centimeters:
                    this.unitScale = 0.01;
                    break;
                case Units.Millimeters:
                    this.unitScale = 0.001;
                    break;
                case Units.Feet:
                    this.unitScale = 0.3048;
                    break;
                case Units.Inches:
                    this.unitScale = 0.0254;
                    break;
                case Units.Yards:
                    this.unitScale = 0.9144;
                    break;
                case Units.Kilometers:
                    this.unitScale = 1000.0;
                    break;
                case Units.Miles:
                    this.unitScale = 1609.34;
                    break;
                case Units.Micrometers:
                    this.unitScale = 1e-06;
                    break;
                case Units.Mils:
                    this.unitScale = 2.54e-05;
                    break;
                case Units.Microinches:
                    this.unitScale = 2.54e-08;
                    break;
                // Any Units value not listed above falls back to 1.0, the same factor as Meters.
                default:
                    this.unitScale = 1.0;
                    break;
            }

            // The settings Unit is cast to string here, so a non-string value throws
            // InvalidCastException before any comparison runs.
            string text = (string)GetSettingsUnit(GetCommonSettings());
            // Branches are tried in order, and the first resource string that equals the setting
            // wins. Each matching branch multiplies the document factor from the switch by a
            // second fixed factor.
            if (StringEquals(text, ResolveStringById(2688)))
            {
                // Example: a document in centimetres gives 0.01 from the switch, so this branch
                // returns 100.0 × 0.01 = 1.0.
                this.unitScale = 100.0 * this.unitScale;
            }
            else if (StringEquals(text, ResolveStringById(2714)))
            {
                // Example: a document in feet gives 0.3048 from the switch, so this branch returns
                // 3.28084 × 0.3048 ≈ 1.00000.
                this.unitScale = 3.28084 * this.unitScale;
            }
            else if (StringEquals(text, ResolveStringById(2726)))
            {
                this.unitScale = 39.3701 * this.unitScale;
            }
            else if (StringEquals(text, ResolveStringById(2742)))
            {
                this.unitScale = 0.001 * this.unitScale;
            }
            else if (StringEquals(text, ResolveStringById(2766)))
            {
                this.unitScale = 1.0 * this.unitScale;
            }
            else if (StringEquals(text, ResolveStringById(2782)))
            {
                this.unitScale = 3.937007874E+07 * this.unitScale;
            }
            else if (StringEquals(text, ResolveStringById(2808)))
            {
                this.unitScale = 1000000.0 * this.unitScale;
            }
            else if (StringEquals(text, ResolveStringById(2834)))
            {
                this.unitScale = 0.000621371 * this.unitScale;
            }
            else if (StringEquals(text, ResolveStringById(2848)))
            {
                this.unitScale = 1000.0 * this.unitScale;
            }
            else if (StringEquals(text, ResolveStringById(2874)))
            {
                this.unitScale = 39370.1 * this.unitScale;
            }
            else if (StringEquals(text, ResolveStringById(2886)))
            {
                this.unitScale = 1.09361 * this.unitScale;
            }
            else
            {
                // An unmatched setting sets 1.0 outright instead of multiplying, so the document
                // factor from the switch is not kept.
                this.unitScale = 1.0;
            }
            return this.unitScale;
        }

        // Scale from centimetres to the unit chosen in the settings.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetSettingsUnitScale()
        {
            // Unlike ResolveUnitScale, this ignores the document and maps the same resource-string
            // ids directly to fixed factors.
            string text = (string)GetSettingsUnit(GetCommonSettings());
            if (StringEquals(text, ResolveStringById(2688)))
            {
                // Each factor in this chain is about 0.01 times the multiplier for the same id in
                // ResolveUnitScale. For example, id 2714 gives 3.28084 × 0.01 ≈ 0.0328084, and id
                // 2782 gives 3.937007874E+07 × 0.01 = 393700.79.
                this.unitScale = 1.0;
            }
            else if (StringEquals(text, ResolveStringById(2714)))
            {
                this.unitScale = 0.032808399;
            }
            else if (StringEquals(text, ResolveStringById(2726)))
            {
                this.unitScale = 0.3937007874;
            }
            else if (StringEquals(text, ResolveStringById(2742)))
            {
                this.unitScale = 1e-05;
            }
            else if (StringEquals(text, ResolveStringById(2766)))
            {
                this.unitScale = 0.01;
            }
            else if (StringEquals(text, ResolveStringById(2782)))
            {
                this.unitScale = 393700.79;
            }
            else if (StringEquals(text, ResolveStringById(2808)))
            {
                this.unitScale = 10000.0;
            }
            else if (StringEquals(text, ResolveStringById(2834)))
            {
                this.unitScale = 6.2137E-06;
            }
            else if (StringEquals(text, ResolveStringById(2848)))
            {
                this.unitScale = 10.0;
            }
            else if (StringEquals(text, ResolveStringById(2874)))
            {
                this.unitScale = 393.700787402;
            }
            else if (StringEquals(text, ResolveStringById(2886)))
            {
                this.unitScale = 0.010936133;
            }
            else
            {
                // Unmatched settings return 1.0, the same value as the 2688 branch.
                this.unitScale = 1.0;
            }
            return this.unitScale;
        }

        // Scale from centimetres to the active document's unit.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetCentimetresToDocumentUnit()
        {
            // Each factor here is 0.01 divided by the matching factor in GetDocumentUnitToMetres.
            // For example, Feet gives 0.01 / 0.3048 ≈ 0.0328084, and Microinches gives 0.01 /
            // 2.54e-08 ≈ 393700.79.
            Units units = GetDocumentUnits(GetActiveDocument());
            switch (units)
            {
                case Units.Meters:
                    this.unitScale = 0.01;
                    break;
                case Units.Centimeters:
                    this.unitScale = 1.0;
                    break;
                case Units.Millimeters:
                    this.unitScale = 10.0;
                    break;
                case Units.Feet:
                    this.unitScale = 0.032808399;
                    break;
                case Units.Inches:
                    this.unitScale = 0.3937007874;
                    break;
                case Units.Yards:
                    this.unitScale = 0.010936133;
                    break;
                case Units.Kilometers:
                    this.unitScale = 1e-05;
                    break;
                case Units.Miles:
                    this.unitScale = 6.2137E-06;
                    break;
                case Units.Micrometers:
                    this.unitScale = 10000.0;
                    break;
                case Units.Mils:
                    this.unitScale = 393.700787402;
                    break;
                case Units.Microinches:
                    this.unitScale = 393700.79;
                    break;
                // Unlisted units get 1.0, the same factor as Centimeters.
                default:
                    this.unitScale = 1.0;
                    break;
            }
            return this.unitScale;
        }

        // Scale from the active document's unit to metres.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetDocumentUnitToMetres()
        {
            // This is the same table as the first switch in ResolveUnitScale, so a factor changed
            // here must also change there to keep both methods agreeing.
            Units units = GetDocumentUnits(GetActiveDocument());
            switch (units)
            {
                case Units.Meters:
                    this.unitScale = 1.0;
                    break;
                case Units.Centimeters:
                    this.unitScale = 0.01;
                    break;
                case Units.Millimeters:
                    this.unitScale = 0.001;
                    break;
                case Units.Feet:
                    this.unitScale = 0.3048;
                    break;
                case Units.Inches:
                    this.unitScale = 0.0254;
                    break;
                case Units.Yards:
                    this.unitScale = 0.9144;
                    break;
                case Units.Kilometers:
                    this.unitScale = 1000.0;
                    break;
                case Units.Miles:
                    this.unitScale = 1609.34;
                    break;
                case Units.Micrometers:
                    this.unitScale = 1e-06;
                    break;
                case Units.Mils:
                    this.unitScale = 2.54e-05;
                    break;
                case Units.Microinches:
                    this.unitScale = 2.54e-08;
                    break;
                default:
                    this.unitScale = 1.0;
                    break;
            }
            return this.unitScale;
        }

        public UnitScaleCalculator()
        {
            this.unitScale = 1.0;
        }

        /// <summary>
        /// Returns Application.ActiveDocument typed as object. If there is no active document, the
        /// later cast in GetDocumentUnits yields null, and reading Units throws
        /// NullReferenceException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetActiveDocument()
        {
            return Autodesk.Navisworks.Api.Application.ActiveDocument;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Units GetDocumentUnits(object document)
        {
            return ((Document)document).Units;
        }

        /// <summary>
        /// Returns CommonSettings.getSettings typed as object. GetSettingsUnit casts it back to
        /// CommonSettings before reading Unit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCommonSettings()
        {
            return CommonSettings.getSettings;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSettingsUnit(object settings)
        {
            return ((CommonSettings)settings).Unit;
        }

        /// <summary>
        /// Looks up a resource string by numeric id. The callers only compare the result against
        /// the settings unit and do not interpret it further.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ResolveStringById(int id)
        {
            return StringResources.YBmAtAYaW(id);
        }

        /// <summary>
        /// Casts both sides to string and uses string ==, which compares values ordinally and
        /// case-sensitively and treats two nulls as equal. A non-string argument throws
        /// InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool StringEquals(object left, object right)
        {
            return (string)left == (string)right;
        }
    }
}
