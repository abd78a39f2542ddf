using FileHelpers;

/// <summary>
/// One row of Notificationdata: id,message.
/// </summary>
[DelimitedRecord(",")]
[IgnoreFirst(1)]
[IgnoreEmptyLines]
public class NotificationDataStruct : IReturnID
{
    public uint nID;
    [FieldQuoted('"', QuoteMode.OptionalForBoth)]
    public string nContent;

    public uint GetID()
    {
        return nID;
    }
}
