/// <summary>
/// Public integer settings with defaults, plus Suffix and Mode strings. Message picks one of two
/// looked-up prefixes, depending on whether Mode still equals its initial looked-up value, and
/// appends Suffix.
/// </summary>
internal sealed class SettingsLabel
{
    public int Step = 1;

    public int Offset = -1;

    public int Limit = 55;

    public int Threshold = 89;

    public int Padding = 5;

    public int Spacing = 8;

    public int Margin = 8;

    public string Suffix = ResourceStrings.LookupString(-1879445446);

    public string Mode = ResourceStrings.LookupString(-1879464716);

    public string Message
    {
        get
        {
            if (this.Mode == ResourceStrings.LookupString(-1879464716))
            {
                return ResourceStrings.LookupString(-1879464708) + this.Suffix;
            }
            return ResourceStrings.LookupString(-1879464723) + this.Suffix;
        }
    }
}
