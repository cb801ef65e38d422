/*
 * Numbered request kinds, starting at 1, so a default zero value names no member.
 */
namespace BrivoRia.DB.Data
{
    public enum RequestType
    {
        Plu = 1,
        PluAll = 2,
        Time = 3,
        SystemSetting = 4
    }
}
