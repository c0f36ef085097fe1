using System.ComponentModel;

namespace Canvas2D.Internal
{
    // Stand-ins for the maker's licence validation, which these sources do not hold. No code is
    // ever valid, so Canvas.CheckLicense always rejects.

    internal static class SingletonHolder150
    {
        internal static string Code { get; private set; }

        internal static void SetCode(string code) => Code = code;
    }

    internal static class SingletonHolder125
    {
        internal static bool IsValid() => false;
    }

    internal static class SingletonHolder100
    {
        internal static void Reject() => throw new LicenseException(typeof(Canvas));
    }
}
