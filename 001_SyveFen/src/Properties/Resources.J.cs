namespace SyveFen.Properties
{
    public partial class Resources
    {
        public static string NotConnected => Get();
        public static string Error => Get();
        public static string NoData => Get();
    }
}
