/*
 * Translates a product name into a fixed version label that pairs a four-part version number with
 * a parenthesised date, by comparing the name against a chain of literal names. The first equal
 * literal decides the result, and any other input, null included, comes back as given.
 */
using System;

namespace VWChecker
{
    /// <summary>
    /// Holds no state, so the single static lookup can be called from anywhere without setup.
    /// </summary>
    public class AppVersions
    {
        /// <summary>
        /// Matching is exact and case-sensitive, so "melletor ag" falls through to the last branch.
        /// </summary>
        public static String getVersion(String productName)
        {
            // Every literal in the chain is distinct, so reordering branches cannot change which
            // label a name gets.
            if (productName == "MELLETOR DBA")
            {
                return "3.0.3.0 (03.06.2021)";
            }
            else if (productName == "MELLETOR DBA Brasil")
            {
                return "2.0.6.1 (26.02.2019)";

            }
            else if (productName == "MELLETOR AG Basic")
            {
                return "2.0.6.2 (03.06.2019)";

            }
            else if (productName == "MELLETOR AG")
            {
                return "2.6.6.2 (03.06.2019)";
            }
            else if (productName == "MELLETOR DBA Pro")
            {
                // Pro and Plus deliberately share the same label, so a caller cannot tell them
                // apart from the result alone.
                return "1.0.6.1 (02.06.2019)";
            }
            else if (productName == "MELLETOR DBA Plus")
            {
                return "1.0.6.1 (02.06.2019)";
            }
            else if (productName == "MELLETOR DBA EX")
            {
                return "2.0.6.2 (02.06.2019)";
            }
            else if (productName == "MELLETOR AG Basic Plus")
            {
                return "1.0.6.1 (12.04.2021)";
            }
            else if (productName == "MELLETOR Tous")
            {
                return "1.0.5.1 (28.02.2019)";
            }
            else if (productName == "MELLETOR DBX")
            {
                return "1.0.6.1 (03.06.2019)";
            }
            else if (productName == "MELLETOR NEWDBX")
            {
                return "1.0.6.1 (02.06.2019)";
            }
            else if (productName == "MELLETOR DBX_BRASIL")
            {
                return "1.0.6.1 (02.06.2019)";
            }
            else if (productName == "NWSouth")
            {
                return "1.0.6.1 (20.02.2019)";
            }
            else if (productName == "NWJapan")
            {
                return "1.0.6.1 (02.06.2019)";
            }
            else if (productName == "NWJapanPlus")
            {
                return "1.0.6.1 (02.06.2019)";
            }
            else
            {
                // For an unknown name such as "Foo" the result is "Foo", so a caller cannot
                // distinguish a miss from a label by type or by null.
                return productName;
            }
        }
    }
}
