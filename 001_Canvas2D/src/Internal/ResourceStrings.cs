namespace Canvas2D.Internal
{
    /// <summary>
    /// Stand-in for the table of cursor resource names, which these sources do not hold with
    /// their cursor files: every key gives the name of the one blank placeholder cursor that
    /// Canvas2D embeds, relative to the Canvas2D namespace as new Cursor(typeof(Canvas), name)
    /// reads it.
    /// </summary>
    internal static class ResourceStrings
    {
        private const string PlaceholderCursor = "PlaceholderCursor.cur";

        internal static string Get(int key) => PlaceholderCursor;
    }
}
