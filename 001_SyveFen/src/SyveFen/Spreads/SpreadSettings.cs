namespace SyveFen.Spreads
{
    /// <summary>A spread instrument: its formula over other instruments and how prices are formed.</summary>
    public class SpreadSettings
    {
        public enum SpreadType { Portfolio, Tick, Long, Short }

        public string Formula = string.Empty;
        public SpreadType Type;
        public bool IsCalculationByPointValue;
        public bool AutoTickSize = true;
        public double CustomTickSize;
    }
}
