namespace SyveFen.Properties
{
    public partial class Resources
    {
        public static string InfoPanel => Get();
        public static string AbsorptionDetector => Get();
        public static string Tape => Get();
        public static string Reconnecting => Get();
        public static string Freeze => Get();
        public static string Unfreeze => Get();
        public static string Add => Get();
        /// <summary>The default hot keys (JSON).</summary>
        public static string Keys => Get();
    }
}
