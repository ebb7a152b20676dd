using OBVENO.DataFeedsCore;
using OBVENO.PlazaConnector.Schemas;

/// <summary>
/// Request for a data scheme, carrying a message id.
/// </summary>
internal sealed class SchemeMessage2 : Message
{
    private SchemeType _scheme;
    private long _messageId;

    /// <summary>
    /// The base always receives SchemeType.RevisionInfo. The requested scheme is kept separately and is
    /// read through GetSchemeType.
    /// </summary>
    public SchemeMessage2(SchemeType scheme, long messageId) : base(SchemeType.RevisionInfo)
    {
        SetSchemeType(scheme);
        SetMessageId(messageId);
    }

    public SchemeType GetSchemeType()
    {
        return _scheme;
    }

    private void SetSchemeType(SchemeType value)
    {
        _scheme = value;
    }

    public long GetMessageId()
    {
        return _messageId;
    }

    private void SetMessageId(long value)
    {
        _messageId = value;
    }

    public override string ToString()
    {
        // Only the requested scheme is formatted; the message id is not.
        return string.Format(ResourceStrings.GetString(-1381760121), GetSchemeType());
    }
}
