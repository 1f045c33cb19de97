/*
 * Computes length scale factors from the active Navisworks document's model units and the unit
 * string held in the common settings. GetDocumentScale gives metres per model unit, and
 * GetScaleFromSettings multiplies that by a per-metre factor chosen by the settings string, so one
 * call gives settings units per model unit. GetSettingsUnitScale and GetInverseDocumentScale
 * return per-centimetre factors from one shared set of numbers: the first is keyed by the settings
 * string and the second by the model units. Every method overwrites the single scale field and
 * returns it, so the field holds only the last result. The settings string is matched first by
 * hash and then by a full text compare.
 */
namespace UnitConversion
{
    using ResourceStrings;
    using ProductSettings;
    using Autodesk.Navisworks.Api;
    using System.Runtime.CompilerServices;

    internal partial class UnitConverter
    {
        /// <summary>
        /// Holds the result of the most recent call. Each public method resets it to one and then
        /// returns its final value, so reading it between calls gives whichever factor was computed
        /// last.
        /// </summary>
        private double scale;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetScaleFromSettings()
        {
            this.scale = 1.0;
            // First stage: metres per model unit, using the same table as GetDocumentScale. Units
            // values not listed fall to the default of one.
            switch (GetDocumentUnits(GetActiveDocument()))
            {
                case Units.Meters:
                    this.scale = 1.0;
                    break;

                case Units.Centimeters:
                    this.scale = 0.01;
                    break;

                case Units.Millimeters:
                    this.scale = 0.001;
                    break;

                case Units.Feet:
                    this.scale = 0.3048;
                    break;

                case Units.Inches:
                    this.scale = 0.0254;
                    break;

                case Units.Yards:
                    this.scale = 0.9144;
                    break;

                case Units.Kilometers:
                    this.scale = 1000.0;
                    break;

                case Units.Miles:
                    this.scale = 1609.34;
                    break;

                case Units.Micrometers:
                    this.scale = 1e-06;
                    break;

                case Units.Mils:
                    this.scale = 2.54e-05;
                    break;

                case Units.Microinches:
                    this.scale = 2.54e-08;
                    break;

                default:
                    this.scale = 1.0;
                    break;
            }

            // Second stage: the settings string is hashed, and each case also compares the full
            // text. A different string that shares a hash therefore falls through to the reset
            // below. Example: a model in Units.Feet gives 0.3048, and the branch with factor 1000
            // turns that into 304.8.
            string str = (string) GetSettingsUnit(GetCommonSettings());
            switch (ComputeSettingsHash(str))
            {
                case 51892444u:
                    if (AreStringsEqual(str, LookupText(2848)))
                    {
                        this.scale = 1000.0 * this.scale;
                        return this.scale;
                    }
                    break;

                case 910262627u:
                    if (AreStringsEqual(str, LookupText(2766)))
                    {
                        this.scale = 1.0 * this.scale;
                        return this.scale;
                    }
                    break;

                case 996264821u:
                    if (AreStringsEqual(str, LookupText(2714)))
                    {
                        // The factors in this switch are per metre. For a model in Units.Inches
                        // this branch gives 0.0254 × 3.28084 ≈ 0.0833.
                        this.scale = 3.28084 * this.scale;
                        return this.scale;
                    }
                    break;

                case 1886959913u:
                    if (AreStringsEqual(str, LookupText(2808)))
                    {
                        this.scale = 1e+06 * this.scale;
                        return this.scale;
                    }
                    break;

                case 2169284683u:
                    if (AreStringsEqual(str, LookupText(2782)))
                    {
                        this.scale = 3.937007874e+07 * this.scale;
                        return this.scale;
                    }
                    break;

                case 2810624126u:
                    if (AreStringsEqual(str, LookupText(2886)))
                    {
                        this.scale = 1.09361 * this.scale;
                        return this.scale;
                    }
                    break;

                case 2915358977u:
                    if (AreStringsEqual(str, LookupText(2834)))
                    {
                        this.scale = 0.000621371 * this.scale;
                        return this.scale;
                    }
                    break;

                case 3312656897u:
                    if (AreStringsEqual(str, LookupText(2726)))
                    {
                        this.scale = 39.3701 * this.scale;
                        return this.scale;
                    }
                    break;

                case 3503163398u:
                    if (AreStringsEqual(str, LookupText(2742)))
                    {
                        this.scale = 0.001 * this.scale;
                        return this.scale;
                    }
                    break;

                case 3882850346u:
                    if (AreStringsEqual(str, LookupText(2874)))
                    {
                        this.scale = 39370.1 * this.scale;
                        return this.scale;
                    }
                    break;

                case 4115880384u:
                    if (AreStringsEqual(str, LookupText(2688)))
                    {
                        this.scale = 100.0 * this.scale;
                        return this.scale;
                    }
                    break;
            }
            // Reached when no case matched. This discards the document factor as well, so an
            // unrecognised settings string gives one for every model unit. GetSettingsUnitScale
            // never reads the document at all.
            this.scale = 1.0;
            return this.scale;
        }

        /// <summary>
        /// Returns the factor from centimetres into the settings unit. Each branch is the matching
        /// per-metre factor in GetScaleFromSettings divided by 100, for example 1000 / 100 = 10
        /// and 3.28084 / 100 ≈ 0.032808399. Unrecognised settings values give one. Keep both tables
        /// in step when adding a unit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetSettingsUnitScale()
        {
            this.scale = 1.0;
            string str = (string) GetSettingsUnit(GetCommonSettings());
            // Uses the same hash constants and text ids as GetScaleFromSettings, so a unit added
            // there needs a case here with the identical hash and id.
            switch (ComputeSettingsHash(str))
            {
                case 51892444u:
                    if (AreStringsEqual(str, LookupText(2848)))
                    {
                        this.scale = 10.0;
                        return this.scale;
                    }
                    break;

                case 910262627u:
                    if (AreStringsEqual(str, LookupText(2766)))
                    {
                        this.scale = 0.01;
                        return this.scale;
                    }
                    break;

                case 996264821u:
                    if (AreStringsEqual(str, LookupText(2714)))
                    {
                        this.scale = 0.032808399;
                        return this.scale;
                    }
                    break;

                case 1886959913u:
                    if (AreStringsEqual(str, LookupText(2808)))
                    {
                        // 1e+06 / 100 = 10000.
                        this.scale = 10000.0;
                        return this.scale;
                    }
                    break;

                case 2169284683u:
                    if (AreStringsEqual(str, LookupText(2782)))
                    {
                        // 393700.79 is 3.937007874e+07 / 100 = 393700.7874, rounded to two
                        // decimals.
                        this.scale = 393700.79;
                        return this.scale;
                    }
                    break;

                case 2810624126u:
                    if (AreStringsEqual(str, LookupText(2886)))
                    {
                        this.scale = 0.010936133;
                        return this.scale;
                    }
                    break;

                case 2915358977u:
                    if (AreStringsEqual(str, LookupText(2834)))
                    {
                        // 0.000621371 / 100 = 6.21371e-06, carried here with one digit fewer.
                        this.scale = 6.2137e-06;
                        return this.scale;
                    }
                    break;

                case 3312656897u:
                    if (AreStringsEqual(str, LookupText(2726)))
                    {
                        this.scale = 0.3937007874;
                        return this.scale;
                    }
                    break;

                case 3503163398u:
                    if (AreStringsEqual(str, LookupText(2742)))
                    {
                        this.scale = 1e-05;
                        return this.scale;
                    }
                    break;

                case 3882850346u:
                    if (AreStringsEqual(str, LookupText(2874)))
                    {
                        this.scale = 393.700787402;
                        return this.scale;
                    }
                    break;

                case 4115880384u:
                    if (AreStringsEqual(str, LookupText(2688)))
                    {
                        // This value has factor one because its per-metre factor in
                        // GetScaleFromSettings is 100.
                        this.scale = 1.0;
                        return this.scale;
                    }
                    break;
            }
            // No case matched, or the text compare failed after a hash hit, so the factor stays
            // one.
            this.scale = 1.0;
            return this.scale;
        }

        /// <summary>
        /// Returns model units per centimetre, which is the reciprocal of how many centimetres one
        /// model unit spans. Units.Meters spans 100 cm and gives 0.01, and Units.Feet spans 30.48
        /// cm and gives about 0.032808399. Its numbers are the same ones used in the branches of
        /// GetSettingsUnitScale.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetInverseDocumentScale()
        {
            this.scale = 1.0;
            switch (GetDocumentUnits(GetActiveDocument()))
            {
                case Units.Meters:
                    this.scale = 0.01;
                    break;

                case Units.Centimeters:
                    this.scale = 1.0;
                    break;

                case Units.Millimeters:
                    this.scale = 10.0;
                    break;

                case Units.Feet:
                    this.scale = 0.032808399;
                    break;

                case Units.Inches:
                    this.scale = 0.3937007874;
                    break;

                case Units.Yards:
                    this.scale = 0.010936133;
                    break;

                case Units.Kilometers:
                    this.scale = 1e-05;
                    break;

                case Units.Miles:
                    this.scale = 6.2137e-06;
                    break;

                case Units.Micrometers:
                    this.scale = 10000.0;
                    break;

                case Units.Mils:
                    this.scale = 393.700787402;
                    break;

                // One microinch is 2.54e-06 cm, and 1 / 2.54e-06 ≈ 393700.79.
                case Units.Microinches:
                    this.scale = 393700.79;
                    break;

                // Any Units value not listed returns one, the same result as Units.Centimeters.
                default:
                    this.scale = 1.0;
                    break;
            }
            return this.scale;
        }

        /// <summary>
        /// Returns metres per model unit, the same table as the first stage of
        /// GetScaleFromSettings but without the settings unit applied. Keep the two tables
        /// identical.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetDocumentScale()
        {
            this.scale = 1.0;
            switch (GetDocumentUnits(GetActiveDocument()))
            {
                case Units.Meters:
                    this.scale = 1.0;
                    break;

                case Units.Centimeters:
                    this.scale = 0.01;
                    break;

                case Units.Millimeters:
                    this.scale = 0.001;
                    break;

                case Units.Feet:
                    this.scale = 0.3048;
                    break;

                case Units.Inches:
                    this.scale = 0.0254;
                    break;

                case Units.Yards:
                    this.scale = 0.9144;
                    break;

                case Units.Kilometers:
                    this.scale = 1000.0;
                    break;

                case Units.Miles:
                    this.scale = 1609.34;
                    break;

                case Units.Micrometers:
                    this.scale = 1e-06;
                    break;

                case Units.Mils:
                    this.scale = 2.54e-05;
                    break;

                case Units.Microinches:
                    this.scale = 2.54e-08;
                    break;

                // Any Units value not listed returns one, the same result as Units.Meters.
                default:
                    this.scale = 1.0;
                    break;
            }
            return this.scale;
        }

        /// <summary>
        /// Runs RunStartupHook before any field is set, then sets scale to one, then passes the new
        /// instance to ewGv6Hba42bZ0yxZTpX.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UnitConverter()
        {
            RunStartupHook();
            this.scale = 1.0;
            ewGv6Hba42bZ0yxZTpX(this);
        }

        /// <summary>
        /// Returns the active document typed as object. GetDocumentUnits casts it back.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetActiveDocument() => 
            Application.ActiveDocument;

        /// <summary>
        /// A null argument makes the Units access throw NullReferenceException, and an object that
        /// is not a Document throws InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Units GetDocumentUnits(object document) => 
            ((Document) document).Units;

        /// <summary>
        /// Read fresh on each call rather than cached on the instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCommonSettings() => 
            CommonSettings.getSettings;

        /// <summary>
        /// The Unit value is returned as object, and callers cast it to string. A value of any
        /// other type would throw InvalidCastException at that cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSettingsUnit(object settings) => 
            ((CommonSettings) settings).Unit;

        /// <summary>
        /// Supplies the switch key for both settings tables. Every case constant must equal this
        /// function's output for its string, so changing the hash means changing all of them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static uint ComputeSettingsHash(object unit) => 
            Fnv1aHash.ComputeStringHash((string) unit);

        /// <summary>
        /// Returns the text for a numeric id via StringResources.DBKNqdxcu. Each id is paired with
        /// the hash constant in the same case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object LookupText(int id) => 
            StringResources.DBKNqdxcu(id);

        /// <summary>
        /// Uses the string == operator, which is ordinal and case-sensitive and treats two nulls as
        /// equal. A settings value that differs only in letter case therefore matches no branch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AreStringsEqual(object left, object right) => 
            ((string) left) == ((string) right);

        /// <summary>
        /// Called first in the constructor, before scale is initialised.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RunStartupHook()
        {
            Bootstrap.HostBridge.eXhLhWSzEtltm();
        }
    }
}
