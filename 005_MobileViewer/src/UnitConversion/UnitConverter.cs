/*
 * Converts lengths between the active Navisworks document's units and a unit chosen in the
 * product's common settings, returning plain multiplicative factors. The document's unit comes
 * from a switch over the Navisworks Units enum. The settings unit comes from comparing a string
 * against resource strings looked up by integer id. GetUnitScale combines both lookups, while
 * GetSettingsUnitScale, GetInverseUnitScale and GetDocumentUnitScale each use only one. Every
 * getter reads the current document and settings afresh through small static helpers and writes
 * its result into the shared scale field before returning it.
 */
namespace UnitConversion
{
    internal partial class UnitConverter
    {
        /// <summary>
        /// Shared result slot. Each public getter resets it to 1 and then overwrites it, so after a
        /// call it holds only that call's result, and calls on the same instance overwrite each
        /// other.
        /// </summary>
        private double scale;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public double GetUnitScale()
        {
            scale = 1;

            // The first stage yields meters per one document unit; for example, Feet gives 0.3048
            // and Kilometers gives 1000.
            switch (GetDocumentUnits(GetActiveDocument()))
            {
            case Autodesk.Navisworks.Api.Units.Meters:
                scale = 1;
                break;
            case Autodesk.Navisworks.Api.Units.Centimeters:
                scale = 0.01;
                break;
            case Autodesk.Navisworks.Api.Units.Millimeters:
                scale = 0.001;
                break;
            case Autodesk.Navisworks.Api.Units.Feet:
                scale = 0.3048;
                break;
            case Autodesk.Navisworks.Api.Units.Inches:
                scale = 0.0254;
                break;
            case Autodesk.Navisworks.Api.Units.Yards:
                scale = 0.9144;
                break;
            case Autodesk.Navisworks.Api.Units.Kilometers:
                scale = 1000;
                break;
            case Autodesk.Navisworks.Api.Units.Miles:
                scale = 1609.34;
                break;
            case Autodesk.Navisworks.Api.Units.Micrometers:
                scale = 1E-06;
                break;
            case Autodesk.Navisworks.Api.Units.Mils:
                scale = 2.54E-05;
                break;
            case Autodesk.Navisworks.Api.Units.Microinches:
                scale = 2.54E-08;
                break;
            // Any Units value not listed above is treated like meters and gets 1.
            default:
                scale = 1;
                break;
            }

            // The setting is read on every call. If it is not a string, the cast throws
            // InvalidCastException.
            string unit = (string)GetSettingsUnit(GetCommonSettings());

            // Branches are tried in order and the first exact match wins. Each branch multiplies
            // the document factor from the switch by a fixed constant.
            if (StringEquals(unit, GetResourceString(2688)))
            {
                scale = 100 * scale;
            }
            else if (StringEquals(unit, GetResourceString(2714)))
            {
                // Example: a document in Feet gives 0.3048, and if the setting equals resource
                // 2714 the result is 0.3048 × 3.28084 ≈ 1.0000.
                scale = 3.28084 * scale;
            }
            else if (StringEquals(unit, GetResourceString(2726)))
            {
                scale = 39.3701 * scale;
            }
            else if (StringEquals(unit, GetResourceString(2742)))
            {
                scale = 0.001 * scale;
            }
            else if (StringEquals(unit, GetResourceString(2766)))
            {
                // A multiplier of 1 leaves the document factor from the switch unchanged.
                scale = 1 * scale;
            }
            else if (StringEquals(unit, GetResourceString(2782)))
            {
                scale = 39370078.74 * scale;
            }
            else if (StringEquals(unit, GetResourceString(2808)))
            {
                scale = 1000000 * scale;
            }
            else if (StringEquals(unit, GetResourceString(2834)))
            {
                scale = 0.000621371 * scale;
            }
            else if (StringEquals(unit, GetResourceString(2848)))
            {
                // Example: a document in Millimeters gives 0.001, and this branch returns 1000 ×
                // 0.001 = 1.
                scale = 1000 * scale;
            }
            else if (StringEquals(unit, GetResourceString(2874)))
            {
                scale = 39370.1 * scale;
            }
            else if (StringEquals(unit, GetResourceString(2886)))
            {
                scale = 1.09361 * scale;
            }
            else
            {
                // When the setting matches none of the ids, the document factor is discarded and
                // the result is 1 whatever the document's units are.
                scale = 1;
            }

            return scale;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public double GetSettingsUnitScale()
        {
            scale = 1;

            // Unlike GetUnitScale, this result depends only on the settings unit and ignores the
            // active document.
            string unit = (string)GetSettingsUnit(GetCommonSettings());

            // Same ids in the same order as in GetUnitScale, but with absolute constants instead
            // of multipliers. These constants are the same set that appears in
            // GetInverseUnitScale's table.
            if (StringEquals(unit, GetResourceString(2688)))
            {
                scale = 1;
            }
            else if (StringEquals(unit, GetResourceString(2714)))
            {
                scale = 0.032808399;
            }
            else if (StringEquals(unit, GetResourceString(2726)))
            {
                scale = 0.3937007874;
            }
            else if (StringEquals(unit, GetResourceString(2742)))
            {
                scale = 1E-05;
            }
            else if (StringEquals(unit, GetResourceString(2766)))
            {
                scale = 0.01;
            }
            else if (StringEquals(unit, GetResourceString(2782)))
            {
                scale = 393700.79;
            }
            else if (StringEquals(unit, GetResourceString(2808)))
            {
                scale = 10000;
            }
            else if (StringEquals(unit, GetResourceString(2834)))
            {
                scale = 6.2137E-06;
            }
            else if (StringEquals(unit, GetResourceString(2848)))
            {
                scale = 10;
            }
            else if (StringEquals(unit, GetResourceString(2874)))
            {
                scale = 393.700787402;
            }
            else if (StringEquals(unit, GetResourceString(2886)))
            {
                scale = 0.010936133;
            }
            else
            {
                // An unmatched setting falls back to 1.
                scale = 1;
            }

            return scale;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public double GetInverseUnitScale()
        {
            scale = 1;

            // The values are document units per centimeter. Meters gives 0.01 because 1 cm is 0.01
            // m, Millimeters gives 10, and Centimeters gives 1, which leaves values unchanged.
            switch (GetDocumentUnits(GetActiveDocument()))
            {
            case Autodesk.Navisworks.Api.Units.Meters:
                scale = 0.01;
                break;
            case Autodesk.Navisworks.Api.Units.Centimeters:
                scale = 1;
                break;
            case Autodesk.Navisworks.Api.Units.Millimeters:
                scale = 10;
                break;
            case Autodesk.Navisworks.Api.Units.Feet:
                scale = 0.032808399;
                break;
            case Autodesk.Navisworks.Api.Units.Inches:
                scale = 0.3937007874;
                break;
            case Autodesk.Navisworks.Api.Units.Yards:
                scale = 0.010936133;
                break;
            case Autodesk.Navisworks.Api.Units.Kilometers:
                scale = 1E-05;
                break;
            case Autodesk.Navisworks.Api.Units.Miles:
                scale = 6.2137E-06;
                break;
            case Autodesk.Navisworks.Api.Units.Micrometers:
                scale = 10000;
                break;
            case Autodesk.Navisworks.Api.Units.Mils:
                scale = 393.700787402;
                break;
            case Autodesk.Navisworks.Api.Units.Microinches:
                scale = 393700.79;
                break;
            // Unlisted units get 1, the same as Centimeters here.
            default:
                scale = 1;
                break;
            }

            return scale;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public double GetDocumentUnitScale()
        {
            scale = 1;

            // This table matches the first stage of GetUnitScale, with no settings factor applied.
            // A change to one table needs the same change in the other so the two results agree.
            switch (GetDocumentUnits(GetActiveDocument()))
            {
            case Autodesk.Navisworks.Api.Units.Meters:
                scale = 1;
                break;
            case Autodesk.Navisworks.Api.Units.Centimeters:
                scale = 0.01;
                break;
            case Autodesk.Navisworks.Api.Units.Millimeters:
                scale = 0.001;
                break;
            case Autodesk.Navisworks.Api.Units.Feet:
                scale = 0.3048;
                break;
            case Autodesk.Navisworks.Api.Units.Inches:
                scale = 0.0254;
                break;
            case Autodesk.Navisworks.Api.Units.Yards:
                scale = 0.9144;
                break;
            case Autodesk.Navisworks.Api.Units.Kilometers:
                scale = 1000;
                break;
            case Autodesk.Navisworks.Api.Units.Miles:
                scale = 1609.34;
                break;
            case Autodesk.Navisworks.Api.Units.Micrometers:
                scale = 0.000001;
                break;
            case Autodesk.Navisworks.Api.Units.Mils:
                scale = 2.54E-05;
                break;
            case Autodesk.Navisworks.Api.Units.Microinches:
                scale = 2.54E-08;
                break;
            default:
                scale = 1;
                break;
            }

            return scale;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public UnitConverter()
        {
            // Initialize runs first. Setting scale to 1 means the field holds a neutral factor
            // before any getter is called.
            Initialize();
            scale = 1;
            DwE1PI6PLGjhAkJDKHF(this);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetActiveDocument()
        {
            // The document is read at call time and not cached, so each getter sees whichever
            // document is active at that moment.
            return Autodesk.Navisworks.Api.Application.ActiveDocument;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static Autodesk.Navisworks.Api.Units GetDocumentUnits(object document)
        {
            // If no document is active and this value is null, reading Units throws
            // NullReferenceException.
            return ((Autodesk.Navisworks.Api.Document)document).Units;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetCommonSettings()
        {
            // Settings are fetched on every call, so a change to the unit takes effect on the next
            // getter call.
            return ProductSettings.CommonSettings.getSettings;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetSettingsUnit(object settings)
        {
            return ((ProductSettings.CommonSettings)settings).Unit;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetResourceString(int id)
        {
            // The ids are only used to fetch comparison strings here. Nothing in this class
            // interprets their values.
            return ResourceNamespace.ResourceLookup.YARVIOICl(id);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool StringEquals(object left, object right)
        {
            // The string == operator compares by content, ordinal and case-sensitive, and two
            // nulls compare equal. If either argument is not a string, the cast throws.
            return (string)left == (string)right;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
            SupportNamespace.ModelInitializer.W6QPHD5ze3LPF();
        }
    }
}
