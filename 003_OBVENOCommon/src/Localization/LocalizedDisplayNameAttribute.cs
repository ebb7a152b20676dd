namespace OBVENO.Common.Localization
{
    using System;
    using System.ComponentModel;
    using System.Resources;

    using OBVENO.Common.Properties;

    /// <summary>
    /// Атрибут для локализации имён свойств грида и значений перечислений.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        private readonly ResourceManager _resourceManager;
        private readonly string _resourceName;

        public LocalizedDisplayNameAttribute(Type type, string resourceName)
            : base(resourceName)
        {
            _resourceName = resourceName;
            _resourceManager = new ResourceManager(type.FullName, type.Assembly);
        }

        public override string DisplayName => _resourceManager.GetString(_resourceName, Resources.Culture);
    }

    /// <summary>
    /// Атрибут для локализации описаний свойств грида.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private readonly ResourceManager _resourceManager;
        private readonly string _resourceName;

        public LocalizedDescriptionAttribute(Type type, string resourceName)
            : base(resourceName)
        {
            _resourceName = resourceName;
            _resourceManager = new ResourceManager(type.FullName, type.Assembly);
        }

        public override string Description => _resourceManager.GetString(_resourceName, Resources.Culture);
    }
}
