// Stand-in for the obfuscator's per-instance hook on 005's UnitConverter: compiled into 005,
// beside its class; it has nothing to do in this build.
namespace UnitConversion
{
    internal partial class UnitConverter
    {
        private static void DwE1PI6PLGjhAkJDKHF(object instance)
        {
        }
    }
}
