/*
 * Checks the licence library from outside: the device id answers only the library's own key name
 * and repeats itself, version labels pass unknown names through, and the two licence checks are
 * driven by registry values. StoredLicence takes a snapshot of the Expiry and Licence values under
 * the product's current-user key before it writes test values, and Dispose writes that snapshot
 * back. Each licence test therefore wraps its calls in a using block, so the registry is left as
 * it was found even when an assertion fails.
 */
using System;
using CommonFiles;
using Microsoft.Win32;
using VWChecker;
using Xunit;

namespace Tests
{
    /// <summary>The licence library: device id, version labels, registration names and the licence checks.</summary>
    public class LicenceLibraryTests
    {
        [Fact]
        public void DeviceIdAnswersOnlyTheLibrarysOwnKeyAndStaysTheSame()
        {
            // Any key other than the library's default name gives null instead of an id.
            Assert.Null(VMDeviceId.getDeviceId("another key"));
            string id = VMDeviceId.getDeviceId(VMCommon.VMStringManager.constDefaultLibName);
            Assert.False(string.IsNullOrEmpty(id));
            // A second call must return an equal id, so the value has to stay the same across
            // calls.
            Assert.Equal(id, VMDeviceId.getDeviceId(VMCommon.VMStringManager.constDefaultLibName));
        }

        [Fact]
        public void VersionLabelOfAKnownEditionAndAnUnknownNameUnchanged()
        {
            Assert.Equal("1.0.6.1 (20.02.2019)", AppVersions.getVersion("NWSouth"));
            // An unknown name comes back exactly as given, lower case included.
            Assert.Equal("nwjapan", AppVersions.getVersion("nwjapan"));
        }

        [Fact]
        public void RegistrationNameTakesTheBranchTheMarkersLeadTo()
        {
            // Product names are matched against hidden texts, which no product name equals.
            Assert.Equal("#10390", productNameForReg.getstring("Mobile"));
        }

        [Fact]
        public void WithoutAStoredLicenceBothChecksRefuse()
        {
            // Null for both values deletes them, so the checks see no stored licence at all.
            using (StoredLicence.Replace(null, null))
            {
                VWLicense license = VWLicense.License("Navisworks", "Mobile");
                // The parameterless overload must hand back the very object the two-argument call
                // just built.
                Assert.Same(license, VWLicense.License());
                Assert.False(license.checkProductLicense());
                Assert.False(license.clo());
            }
        }

        [Fact]
        public void AForgedLicenceIsRefusedAndAnExpiredOneIsOutOfDate()
        {
            // Expiry a month ahead with a made-up 256-byte licence: the product check must refuse
            // it, while clo is expected to accept because the date still lies ahead.
            using (StoredLicence.Replace(DateTime.Today.AddDays(30).ToString("yyyy-MM-dd"), Convert.ToBase64String(new byte[256])))
            {
                VWLicense forged = VWLicense.License("Navisworks", "Mobile");
                Assert.False(forged.checkProductLicense());
                Assert.True(forged.clo());
            }
            // Yesterday's date with text that is not Base64: both checks must return false, so the
            // malformed licence must not throw.
            using (StoredLicence.Replace(DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd"), "not base64"))
            {
                VWLicense expired = VWLicense.License("Navisworks", "Mobile");
                Assert.False(expired.checkProductLicense());
                Assert.False(expired.clo());
            }
        }

        /// <summary>Puts a licence in the registry for one test, and puts back what was there.</summary>
        private sealed class StoredLicence : IDisposable
        {
            /// <summary>
            /// Null when the value was absent before the test, which makes Dispose delete it again.
            /// </summary>
            private readonly object expiry;
            private readonly object licence;

            private StoredLicence()
            {
                // CreateSubKey opens the key and creates it if it is missing, so the snapshot also
                // works on a machine that never held a licence.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(VWLicense.RegistryPath("Mobile")))
                {
                    expiry = key.GetValue("Expiry");
                    licence = key.GetValue("Licence");
                }
            }

            public static StoredLicence Replace(string expiry, string licence)
            {
                // The snapshot has to be taken before the write, or Dispose would restore the test
                // values.
                StoredLicence saved = new StoredLicence();
                Write(expiry, licence);
                return saved;
            }

            public void Dispose()
            {
                Write(expiry, licence);
            }

            private static void Write(object expiry, object licence)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(VWLicense.RegistryPath("Mobile")))
                {
                    // Both values follow one rule: null deletes the value, and anything else is
                    // written.
                    foreach (var value in new[] { Tuple.Create("Expiry", expiry), Tuple.Create("Licence", licence) })
                    {
                        if (value.Item2 == null)
                        {
                            // Passing false keeps DeleteValue from throwing when the value is
                            // already absent.
                            key.DeleteValue(value.Item1, false);
                        }
                        else
                        {
                            key.SetValue(value.Item1, value.Item2);
                        }
                    }
                }
            }
        }
    }
}
