// Stand-in for the program's hidden-string table (StringTable). The real table hides the
// program's own strings; this stand-in decodes nothing and holds no text: every entry reads as
// an opaque placeholder made from the entry's number, so equal numbers give equal placeholders
// (SettingsStore saves and loads its registry values under these names).
namespace ResourceStrings
{
    internal static class StringTable
    {
        internal static string Get(int entry)
        {
            return "#" + entry;
        }
    }
}
