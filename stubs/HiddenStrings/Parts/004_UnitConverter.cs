// Stand-in for the obfuscator's per-instance hook on 004's UnitConverter: compiled into 004,
// beside its class; it has nothing to do in this build.
namespace UnitConversion
{
    internal partial class UnitConverter
    {
        private static void ewGv6Hba42bZ0yxZTpX(object instance)
        {
        }
    }
}
