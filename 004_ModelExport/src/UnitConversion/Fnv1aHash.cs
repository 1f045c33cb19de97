namespace UnitConversion
{
    /// <summary>
    /// The 32-bit FNV-1a hash of a string's characters, on which UnitConverter switches before it
    /// compares the unit names themselves.
    /// </summary>
    internal static class Fnv1aHash
    {
        internal static uint ComputeStringHash(string text)
        {
            uint hash = 2166136261u;
            if (text != null)
            {
                foreach (char c in text)
                {
                    hash = (c ^ hash) * 16777619u;
                }
            }
            return hash;
        }
    }
}
