namespace Common
{
    internal static class Calc
    {
        /// <summary>
        /// Clamps value to the range min..max, both ends included.
        /// </summary>
        internal static int Limit(int value, int min, int max) => value < min ? min : value > max ? max : value;
    }
}
