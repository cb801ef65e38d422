/*
 * Numbered status values starting at 1, so default zero matches none of these members.
 */
namespace BrivoRia.DB.Data
{
    public enum StatusType
    {
        New = 1,
        Ready = 2,
        Completed = 3,
        Error = 4
    }
}
