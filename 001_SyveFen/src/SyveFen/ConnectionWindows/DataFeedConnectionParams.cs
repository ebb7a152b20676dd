/*
 * Plain settings for choosing one data feed and its credentials, with no behaviour beyond one
 * derived flag.
 */
namespace SyveFen.ConnectionWindows
{
    public class DataFeedConnectionParams
    {
        public bool ConnectionOnStartUp;

        public enum DataFeedType
        {
            Rithmic,
            NinjaTrader,
            IQFeed,
            None = 10
        }

        public DataFeedType DataFeed = DataFeedType.None;

        public string  RithmicLogin = string.Empty;

        public string  RithmicPassword = string.Empty;

        public string IQFeedLogin = string.Empty;

        public string IQFeedPass = string.Empty;

        public int RithmicServer;

        public bool ConnectionToZenFire
        {
            // True only for Rithmic with server index 0; a new instance has DataFeed None, so it
            // starts false.
            get { return (DataFeed == DataFeedType.Rithmic) && (RithmicServer == 0); }
        }
    }
}
