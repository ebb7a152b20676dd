namespace SyveFen.Properties
{
    public partial class Resources
    {
        public static string jxt() => ResourceManager.GetString(nameof(jxt), resourceCulture);
    }
}
