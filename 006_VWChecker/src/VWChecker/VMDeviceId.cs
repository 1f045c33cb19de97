/*
 * Builds a machine identifier from three values read through WMI and the registry, joins them with
 * "|", keeps the joined text in a static field, and returns it encrypted by VMStringCipher.
 * Callers must pass a string equal to VMStringManager.constDefaultLibName, or they get null. Each
 * reader catches its own exceptions and returns a fixed placeholder, so the joined text always has
 * three fields.
 */
using System;

namespace VWChecker
{
    public class VMDeviceId
    {

        /// <summary>
        /// Plain cache of the joined text; after the first call it holds at least "||", so it is
        /// never empty again and the readers run once per process.
        /// </summary>
        static string encryptedData = string.Empty;
        public static string getDeviceId(string uniqueconstant)
        {
            if (uniqueconstant != VMCommon.VMStringManager.constDefaultLibName)
            {
                return null;
            }

            if (string.IsNullOrEmpty(encryptedData))
            {
                // For values A, B and C this becomes "A|B|C"; the order of the three fields
                // matters to whoever later splits it.
                encryptedData = GetBoardSerial() + "|" + GetProcessorId() + "|" + GetRegistryMachineId();
            }

            // Encryption is repeated on every call; only the plain text is cached.
            return VMCommon.VMStringCipher.Encrypt(encryptedData, "|");
        }

        /// <summary>
        /// Uses the first argument as a ManagementClass path and the second as a property name, and
        /// returns that property of the first instance whose value converts to text. Instances
        /// whose read throws (for example a null value) are skipped, and "" means none matched.
        /// Errors from opening the class or enumerating instances are not caught here and reach the
        /// caller.
        /// </summary>
        private static string QueryWmiValue(string queryString, string drive)
        {
            String disksn = "";
            foreach (System.Management.ManagementObject mo in new System.Management.ManagementClass(queryString).GetInstances())
            {
                if (disksn == "")
                {
                    try
                    {
                        {
                            disksn = mo[drive].ToString();
                            break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return disksn;
        }

        private static string GetBoardSerial()
        {
            try
            {
                string machineGuid = QueryWmiValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Cryptography", "MachineGuid");

                if (string.IsNullOrEmpty(machineGuid))
                {
                    // The query is simply repeated once when the first attempt yields an empty
                    // string.
                    machineGuid = QueryWmiValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Cryptography", "MachineGuid");
                }


                return machineGuid;
            }
            catch
            {
                // Any exception from the query ends up here, so the first field is never null.
                return "MACHINE_GUID_UNAVAILABLE";
            }
        }

        private static string GetProcessorId()
        {
            try
            {
                return QueryWmiValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductId");
            }
            catch
            {

                return "PRODUCT_ID_UNAVAILABLE";
            }
        }
        private static string GetRegistryMachineId()
        {

            Microsoft.Win32.RegistryKey localMachineX64View;
            Microsoft.Win32.RegistryKey localMachineX86View;

            try
            {

                string returnValue = String.Empty;

                // Picking the view explicitly makes a 32-bit process on a 64-bit system read the
                // native hive instead of the redirected one.
                if (Environment.Is64BitOperatingSystem)
                {


                    localMachineX64View =
                    Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);

                    using (Microsoft.Win32.RegistryKey rk = localMachineX64View.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion",
                        Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        // A missing value yields "", a missing subkey makes rk null, and a
                        // non-string value makes the cast throw; the last two land in the catch
                        // below.
                        returnValue = (string)rk.GetValue("InstallDate", "");
                    }

                    localMachineX64View.Close();
                    localMachineX64View.Dispose();




                }
                else
                {

                    localMachineX86View =
                    Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);

                    using (Microsoft.Win32.RegistryKey rk = localMachineX86View.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion",
                        Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        returnValue = (string)rk.GetValue("InstallDate", "");
                    }

                    localMachineX86View.Close();
                    localMachineX86View.Dispose();

                }

                return returnValue;
            }
            catch
            {
                // Covers any failure above, including a null subkey or a failed cast, so the third
                // field is always text.
                return "INSTALL_DATE_UNAVAILABLE";
            }

        }
    }
}
