// Stand-in for the scale SDK's hidden-string table (StringLookup). The real table hides the
// SDK's own strings; this stand-in decodes nothing and holds no text: every entry reads as an
// opaque placeholder made from the entry's number, so equal numbers give equal placeholders.
namespace Selvaren.Net
{
    internal static class StringLookup
    {
        internal static string Get(int entry)
        {
            return "#" + entry;
        }
    }
}
