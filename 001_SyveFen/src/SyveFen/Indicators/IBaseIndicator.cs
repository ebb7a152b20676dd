namespace SyveFen.Indicators
{
    /// <summary>Marks a chart indicator's settings (as against an indicator object) in the indicator lists.</summary>
    public interface IBaseIndicator
    {
    }
}
