namespace SyveFen
{
    public delegate void SpreadCallback(object data, int count);

    /// <summary>Where a spread chart's history request hands back its bars.</summary>
    public class SpreadDataFeed
    {
        private SpreadCallback _callback;

        public void OnSpreadCandles(SpreadCallback callback) => _callback = callback;

        public void Deliver(object data, int count) => _callback?.Invoke(data, count);
    }
}
