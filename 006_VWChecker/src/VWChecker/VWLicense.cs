using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using CommonFiles;
using Microsoft.Win32;

namespace VWChecker
{
    /// <summary>
    /// The licence of one product on this machine, as an installer stores it in the current user's
    /// registry under the product's registration name: the expiry date ("Expiry", yyyy-MM-dd) and the
    /// issuer's signature ("Licence", Base64) over product, device id and expiry. Only the issuer's
    /// public key is here, so no key can be made from this library.
    /// </summary>
    public class VWLicense
    {
        private const string IssuerPublicKey = "<RSAKeyValue><Modulus>qgwFEymCXFqOQo6lQONzCX5EaVO3rbbJXtlo+oKZs0BXxex0gA4ujB0B10KEsO9+1XIOmiGuBf+yXzs0irfVtCMxO0PUSsvqsbQZL1rvfmmMyH9Juuwvi0FsOJsqeedZi5gnd7w0f5CR6qVJ/BMXdpgNcz7zpCxnHSeeT7BJlWUxEO2PBUpystq9asPYvvhfC+FAaxWk5ERhts0tggYUkysNYEED407MKk95RBWizvV24GFmFOPTJz+Nw5HKHDNyxGh8pDXjIWAl5JTQJtvFd8ou12s7pE1GdZKVRRD6MzC2GtanKc5eYoMMu2nb8thWvVcN01pBezFDxONb5airnQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        private static VWLicense current = new VWLicense(null, null, null, null);

        private readonly string productName;
        private readonly string deviceId;
        private readonly string expiry;
        private readonly string signature;

        private VWLicense(string productName, string deviceId, string expiry, string signature)
        {
            this.productName = productName;
            this.deviceId = deviceId;
            this.expiry = expiry;
            this.signature = signature;
        }

        /// <summary>
        /// Reads the licence stored for the product on this machine and keeps it as the current one.
        /// </summary>
        public static VWLicense License(string applicationName, string productName)
        {
            string expiry = null, signature = null;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPath(productName)))
            {
                if (key != null)
                {
                    expiry = key.GetValue("Expiry") as string;
                    signature = key.GetValue("Licence") as string;
                }
            }
            current = new VWLicense(productName, VMDeviceId.getDeviceId(VMCommon.VMStringManager.constDefaultLibName), expiry, signature);
            return current;
        }

        /// <summary>The licence read last; one that passes nothing when none was read.</summary>
        public static VWLicense License()
        {
            return current;
        }

        /// <summary>The registry key, under the current user, where a product's licence is stored.</summary>
        internal static string RegistryPath(string productName)
        {
            return "Software\\" + productNameForReg.getstring(productName);
        }

        /// <summary>True only when the stored licence was issued for this product on this machine.</summary>
        public bool checkProductLicense()
        {
            if (productName == null || expiry == null || signature == null)
            {
                return false;
            }
            try
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(IssuerPublicKey);
                    byte[] signed = Encoding.UTF8.GetBytes(productName + "|" + deviceId + "|" + expiry);
                    return rsa.VerifyData(signed, CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(signature));
                }
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>True only while the stored licence has not expired.</summary>
        public bool clo()
        {
            DateTime until;
            return DateTime.TryParseExact(expiry, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out until)
                && DateTime.Today <= until;
        }
    }
}
