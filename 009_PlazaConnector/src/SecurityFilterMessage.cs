/*
 * Wraps a SecurityFilter in a message whose scheme is fixed by the constructor. The filter is set
 * once and only read afterwards, including by ToString, which formats it through a template held
 * in resources.
 */
using OBVENO.DataFeedsCore;
using OBVENO.PlazaConnector.Schemas;

/// <summary>
/// Instrument lookup request carrying a filter, sent on the SecurityFilter scheme.
/// </summary>
internal sealed class SecurityFilterMessage : Message
{
    private SecurityFilter _filter;

    public SecurityFilterMessage(SecurityFilter filter) : base(SchemeType.SecurityFilter)
    {
        SetSecurityFilter(filter);
    }

    public SecurityFilter GetSecurityFilter()
    {
        return _filter;
    }

    private void SetSecurityFilter(SecurityFilter value)
    {
        _filter = value;
    }

    public override string ToString()
    {
        return string.Format(ResourceStrings.GetString(-1381752024), GetSecurityFilter());
    }
}
