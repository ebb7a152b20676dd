namespace SyveFen
{
    public delegate void SpreadCallback(object data, int count);

    /// <summary>Where a spread chart's history request hands back its bars.</summary>
    public class SpreadDataFeed
    {
        public void OnSpreadCandles(SpreadCallback callback) { }
    }
}
