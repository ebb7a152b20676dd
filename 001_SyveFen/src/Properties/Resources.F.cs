namespace SyveFen.Properties
{
    public partial class Resources
    {
        public static string MyBuyOrders => Get();
        public static string MySellOrders => Get();
    }
}
