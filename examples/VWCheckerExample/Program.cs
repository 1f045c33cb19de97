using System;
using CommonFiles;
using VWChecker;

namespace VWCheckerExample
{
    /// <summary>
    /// Prints this machine's device id, then for each edition named on the command line its version
    /// label, its registration name and what the licence checks answer for it.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            Console.WriteLine("device id: " + VMDeviceId.getDeviceId(VMCommon.VMStringManager.constDefaultLibName));
            foreach (string edition in args)
            {
                VWLicense license = VWLicense.License("VWCheckerExample", edition);
                Console.WriteLine(edition + ":");
                Console.WriteLine("  version label:      " + AppVersions.getVersion(edition));
                Console.WriteLine("  registration name:  " + productNameForReg.getstring(edition));
                Console.WriteLine("  licensed product:   " + license.checkProductLicense());
                Console.WriteLine("  licence in date:    " + license.clo());
            }
        }
    }
}
