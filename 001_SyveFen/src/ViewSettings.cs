/// <summary>
/// Mutable display options: an enable flag, scale and weight defaulting to 1, and empty prefix and
/// suffix strings.
/// </summary>
public sealed class ViewSettings
{
    #region Fields

    public bool IsEnabled;

    public double Scale = 1;

    public double Weight = 1;

    public string Prefix = string.Empty;
    public string Suffix = string.Empty;

    #endregion
}
