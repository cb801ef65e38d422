/*
 * Fixed message text for when a workstation is used before Start has been called on it.
 */
namespace Selvaren.Net
{
    internal static class SystemStrings
    {
        internal const string PROGRAMMING_ERROR = "Programming error: the workstation has no port; call Start first.";
    }
}
