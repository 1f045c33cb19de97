// Stand-in for the obfuscator's runtime that the parts were shipped with. Nothing is decoded here:
// every hidden-string lookup returns a marker made from the id alone ("#" and the id), and the
// start-up hooks have nothing to do in this build.
using System.Globalization;

namespace HiddenStrings
{
    internal static class Marker
    {
        /// <summary>The one rule for every lookup: "#" followed by the id, e.g. "#634".</summary>
        internal static string For(int id)
        {
            return "#" + id.ToString(CultureInfo.InvariantCulture);
        }
    }
}

namespace ResourceStrings
{
    public static class ResourceProvider
    {
        public static string dBDc6DqXI(int id) => HiddenStrings.Marker.For(id);
    }

    public static class StringTable
    {
        public static string y7VBgqvcQ(int id) => HiddenStrings.Marker.For(id);
    }

    public static class StringResources
    {
        public static string YBmAtAYaW(int id) => HiddenStrings.Marker.For(id);

        public static string GetString(int id) => HiddenStrings.Marker.For(id);

        public static string DBKNqdxcu(int id) => HiddenStrings.Marker.For(id);
    }
}

namespace ResourceNamespace
{
    public static class ResourceLookup
    {
        public static string YARVIOICl(int id) => HiddenStrings.Marker.For(id);
    }
}

namespace Resources2
{
    public static class StringTable
    {
        public static string nNi4aN9DLJ(int id) => HiddenStrings.Marker.For(id);
    }
}

namespace StartupServices
{
    public static class Bootstrapper
    {
        public static void GnjbE2oz0RTAA()
        {
        }
    }
}

namespace Bootstrap
{
    public static class HostBridge
    {
        public static void eXhLhWSzEtltm()
        {
        }
    }
}

namespace SupportNamespace
{
    public static class ModelInitializer
    {
        public static void W6QPHD5ze3LPF()
        {
        }
    }
}
