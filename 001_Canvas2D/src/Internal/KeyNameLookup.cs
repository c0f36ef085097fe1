using System;

namespace Canvas2D.Internal
{
    /// <summary>
    /// Stand-in for the string table that the shipped build decodes at run time, which these
    /// sources do not hold: every key gives String.Empty.
    /// </summary>
    internal static class KeyNameLookup
    {
        internal static string Get(int key) => String.Empty;
    }
}
