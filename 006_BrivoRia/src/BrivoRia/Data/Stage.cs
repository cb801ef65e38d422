/*
 * Five stages numbered 0 to 4 by declaration order, starting at ReadingInvoice.
 */
namespace BrivoRia.Data {
    public enum Stage {
        ReadingInvoice,
        StopReadingInvoice,
        WaitForStopReadingInvoice,
        Sending,
        WaitForStartReadingInvoice,
    }
}
