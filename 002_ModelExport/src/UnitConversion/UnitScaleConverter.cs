/*
 * Turns the active Navisworks document's length units, and a unit string read from the common
 * product settings, into numeric scale factors. GetDocumentScale maps each document unit to its
 * length in metres, and GetInverseDocumentScale maps it to the number of document units in one
 * centimetre. GetScaleFromSettingsUnit picks a factor from the settings string alone, while
 * GetScaleFromSettings multiplies the metre factor by a factor chosen from that string. Each
 * public method resets the shared unitScale field to 1, fills it and returns it, so the field
 * holds the result of the most recent call. Settings strings are compared against entries fetched
 * by id from a resource string table.
 */
#pragma warning disable
using Autodesk.Navisworks.Api;

namespace UnitConversion
{
    internal partial class UnitScaleConverter
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public double GetScaleFromSettings()
        {
            // Starting at 1 means the default arm leaves a neutral factor.
            unitScale = 1d;
            // The document factor is found first, because the settings branches below multiply
            // into it.
            Units units = GetDocumentUnits(GetActiveDocument());
            // Each arm stores the length of one document unit in metres. For example, Feet gives
            // 0.3048 and Kilometers gives 1000.
            switch (units)
            {
                case Units.Meters:
                    unitScale = 1d;
                    break;
                case Units.Centimeters:
                    unitScale = 0.01;
                    break;
                case Units.Millimeters:
                    unitScale = 0.001;
                    break;
                case Units.Feet:
                    unitScale = 0.3048;
                    break;
                case Units.Inches:
                    unitScale = 0.0254;
                    break;
                case Units.Yards:
                    unitScale = 0.9144;
                    break;
                case Units.Kilometers:
                    unitScale = 1000d;
                    break;
                case Units.Miles:
                    unitScale = 1609.34;
                    break;
                case Units.Micrometers:
                    unitScale = 1e-06;
                    break;
                case Units.Mils:
                    unitScale = 2.54e-05;
                    break;
                case Units.Microinches:
                    unitScale = 2.54e-08;
                    break;
                // Any enum member not listed here is scaled as if it were metres.
                default:
                    unitScale = 1d;
                    break;
            }

            // The comparison is an exact, case-sensitive match against each looked-up string in
            // turn, and the first match wins.
            string unit = (string)GetSettingsUnit(GetCommonSettings());
            if (AreStringsEqual(unit, LookupString(2848)))
            {
                // Worked example: a Millimeters document gives 0.001, and a match here turns it
                // into 1000 × 0.001 = 1.
                unitScale = 1000d * unitScale;
            }
            else if (AreStringsEqual(unit, LookupString(2766)))
            {
                unitScale = 1d * unitScale;
            }
            else if (AreStringsEqual(unit, LookupString(2714)))
            {
                unitScale = 3.28084 * unitScale;
            }
            else if (AreStringsEqual(unit, LookupString(2808)))
            {
                unitScale = 1e+06 * unitScale;
            }
            else if (AreStringsEqual(unit, LookupString(2782)))
            {
                unitScale = 3.937007874e+07 * unitScale;
            }
            else if (AreStringsEqual(unit, LookupString(2886)))
            {
                unitScale = 1.09361 * unitScale;
            }
            else if (AreStringsEqual(unit, LookupString(2834)))
            {
                unitScale = 0.000621371 * unitScale;
            }
            else if (AreStringsEqual(unit, LookupString(2726)))
            {
                unitScale = 39.3701 * unitScale;
            }
            else if (AreStringsEqual(unit, LookupString(2742)))
            {
                unitScale = 0.001 * unitScale;
            }
            else if (AreStringsEqual(unit, LookupString(2874)))
            {
                unitScale = 39370.1 * unitScale;
            }
            else if (AreStringsEqual(unit, LookupString(2688)))
            {
                unitScale = 100d * unitScale;
            }
            else
            {
                // Unlike the other branches this one does not multiply, so an unmatched settings
                // string yields 1 whatever the document units are.
                unitScale = 1d;
            }
            // The same value is also left in the unitScale field.
            return unitScale;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public double GetScaleFromSettingsUnit()
        {
            // This result depends only on the settings string, not on the document. Its factors
            // are the same set that GetInverseDocumentScale uses for document units.
            unitScale = 1d;
            string unit = (string)GetSettingsUnit(GetCommonSettings());
            if (AreStringsEqual(unit, LookupString(2848)))
            {
                unitScale = 10d;
            }
            else if (AreStringsEqual(unit, LookupString(2766)))
            {
                unitScale = 0.01;
            }
            else if (AreStringsEqual(unit, LookupString(2714)))
            {
                unitScale = 0.032808399;
            }
            else if (AreStringsEqual(unit, LookupString(2808)))
            {
                unitScale = 10000d;
            }
            else if (AreStringsEqual(unit, LookupString(2782)))
            {
                unitScale = 393700.79;
            }
            else if (AreStringsEqual(unit, LookupString(2886)))
            {
                unitScale = 0.010936133;
            }
            else if (AreStringsEqual(unit, LookupString(2834)))
            {
                unitScale = 6.2137e-06;
            }
            else if (AreStringsEqual(unit, LookupString(2726)))
            {
                unitScale = 0.3937007874;
            }
            else if (AreStringsEqual(unit, LookupString(2742)))
            {
                unitScale = 1e-05;
            }
            else if (AreStringsEqual(unit, LookupString(2874)))
            {
                unitScale = 393.700787402;
            }
            else if (AreStringsEqual(unit, LookupString(2688)))
            {
                // Both this match and an unmatched string give 1.
                unitScale = 1d;
            }
            else
            {
                unitScale = 1d;
            }
            return unitScale;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public double GetInverseDocumentScale()
        {
            unitScale = 1d;
            // No settings value is consulted here; only the document's Units enum decides the
            // result.
            Units units = GetDocumentUnits(GetActiveDocument());
            switch (units)
            {
                // Each arm stores how many document units make up one centimetre. For example,
                // Meters gives 0.01, Millimeters gives 10 and Inches gives about 0.3937.
                case Units.Meters:
                    unitScale = 0.01;
                    break;
                case Units.Centimeters:
                    unitScale = 1d;
                    break;
                case Units.Millimeters:
                    unitScale = 10d;
                    break;
                case Units.Feet:
                    unitScale = 0.032808399;
                    break;
                case Units.Inches:
                    unitScale = 0.3937007874;
                    break;
                case Units.Yards:
                    unitScale = 0.010936133;
                    break;
                case Units.Kilometers:
                    unitScale = 1e-05;
                    break;
                case Units.Miles:
                    unitScale = 6.2137e-06;
                    break;
                case Units.Micrometers:
                    unitScale = 10000d;
                    break;
                case Units.Mils:
                    unitScale = 393.700787402;
                    break;
                case Units.Microinches:
                    unitScale = 393700.79;
                    break;
                // Unlisted units fall back to 1, the same value as Centimeters.
                default:
                    unitScale = 1d;
                    break;
            }
            return unitScale;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public double GetDocumentScale()
        {
            // This matches the first half of GetScaleFromSettings but applies no settings factor.
            unitScale = 1d;
            Units units = GetDocumentUnits(GetActiveDocument());
            switch (units)
            {
                // Each arm gives metres per document unit. For example, a Yards document returns
                // 0.9144, so a length of 10 document units is 9.144 m.
                case Units.Meters:
                    unitScale = 1d;
                    break;
                case Units.Centimeters:
                    unitScale = 0.01;
                    break;
                case Units.Millimeters:
                    unitScale = 0.001;
                    break;
                case Units.Feet:
                    unitScale = 0.3048;
                    break;
                case Units.Inches:
                    unitScale = 0.0254;
                    break;
                case Units.Yards:
                    unitScale = 0.9144;
                    break;
                case Units.Kilometers:
                    unitScale = 1000d;
                    break;
                case Units.Miles:
                    unitScale = 1609.34;
                    break;
                case Units.Micrometers:
                    unitScale = 1e-06;
                    break;
                case Units.Mils:
                    unitScale = 2.54e-05;
                    break;
                case Units.Microinches:
                    unitScale = 2.54e-08;
                    break;
                default:
                    unitScale = 1d;
                    break;
            }
            return unitScale;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public UnitScaleConverter()
        {
            // The static Initialize call runs before the instance field is assigned.
            Initialize();
            // This gives the field a neutral factor before any Get method has run.
            this.unitScale = 1d;
            cyGhnHweqT2CDFpPDsJ(this);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetActiveDocument()
        {
            // If this is null, GetDocumentUnits throws a NullReferenceException when it reads
            // Units.
            return global::Autodesk.Navisworks.Api.Application.ActiveDocument;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static Units GetDocumentUnits(object document)
        {
            // The cast throws an InvalidCastException for anything that is not a Document.
            return ((Document)document).Units;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetCommonSettings()
        {
            // The value is returned as object, and GetSettingsUnit casts it back.
            return global::ProductSettings.CommonSettings.getSettings;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetSettingsUnit(object settings)
        {
            // The cast throws an InvalidCastException for anything that is not a CommonSettings.
            // The callers then cast the returned Unit to string.
            return ((global::ProductSettings.CommonSettings)settings).Unit;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object LookupString(int id)
        {
            // The entry is fetched again on every call. GetScaleFromSettings and
            // GetScaleFromSettingsUnit may each perform up to eleven lookups before they fall
            // through to the else branch.
            return global::ResourceStrings.StringTable.y7VBgqvcQ(id);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool AreStringsEqual(object left, object right)
        {
            // Both sides are cast to string, so a non-string argument throws. The == operator on
            // strings is ordinal and case-sensitive; two nulls compare equal, while null against
            // any text does not.
            return (string)left == (string)right;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
            global::StartupServices.Bootstrapper.GnjbE2oz0RTAA();
        }

        /// <summary>
        /// Every public Get method and the constructor write this field. It holds only the latest
        /// result, so callers should use the returned value rather than reading it after another
        /// call.
        /// </summary>
        private double unitScale;
    }
}
