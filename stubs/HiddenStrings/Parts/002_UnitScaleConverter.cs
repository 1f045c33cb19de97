// Stand-in for the obfuscator's per-instance hook on 002's UnitScaleConverter: compiled into 002,
// beside its class; it has nothing to do in this build.
namespace UnitConversion
{
    internal partial class UnitScaleConverter
    {
        private static void cyGhnHweqT2CDFpPDsJ(object instance)
        {
        }
    }
}
