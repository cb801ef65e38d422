/*
 * Defines two int-backed enums, one for command results and one for workstation status, with every
 * member given an explicit number.
 */
namespace Selvaren.Net
{
    /// <summary>
    /// OK is 0, so a default or uninitialized CommandResult reads as OK rather than None, which is
    /// -1.
    /// </summary>
    public enum CommandResult 
    {
        None = -1,
        OK = 0,
        Failed = 1,
        Timeout = 2,
        ConnectionFailed = 3,
        BadFormatDataReceived = 4,
        SendingDataFailed = 5,
        ReceivingDataFailed = 6,
        BadFormatDataSending = 7,
        NullObject = 8,
        PLUListEmpty = 9,
        UserNameOrPasswordEmpty = 10,
        ListEmpty = 11,
        IncorrectNumberOfList = 12,
        Busy = 13,
        NoIvoice = 14,
        WorkstationUnavailable = 15,
        ReportListEmpty = 16,
        BadSendingDataLength = 17,
        InvalidIPFormat = 18,
        CanceledByUser = 19,
        ExceptionError = 20,
        DuplicatedHotkey = 21,
        InvalidIP = 22,
        NotPermitted = 23,
        MessageEmpty = 24,
        ReadInvoiceDisabled = 25,
        CommandDisabled = 26,
        DuplicateIP = 27,
        InvalidNumberOfItems = 28,
        /// <summary>
        /// Values run from -1 to 29 with no gaps; casting an int outside that range still compiles
        /// and yields an unnamed value.
        /// </summary>
        Continue = 29,
    }

    /// <summary>
    /// Here None is 0, so default(WorkstationStatus) is None, unlike CommandResult.
    /// </summary>
    public enum WorkstationStatus
    {
        None = 0,
        Unavailable = 1,
        Available = 2,
        Ready = 3,
        ReadingInvoices = 4,
        DataSyncing = 5,
        Error = 6,
        NotPermitted = 7,
    }
}
