namespace OBVENO.Common.Localization
{
    using System.ComponentModel;
    using System.Reflection;
    using System.Resources;

    using OBVENO.Common.Properties;

    /// <summary>
    /// Атрибут для локализации категорий свойств грида.
    /// </summary>
    public class LocalizedCategoryAttribute : CategoryAttribute
    {
        /// <summary>
        /// Менеджер ресурсов.
        /// </summary>
        private readonly ResourceManager _resourceManager;

        /// <summary>
        /// Название ресурса.
        /// </summary>
        private readonly string _resourceName;

        /// <summary>
        /// Поле.
        /// </summary>
        private readonly FieldInfo _field;

        /// <summary>
        /// Инициализация экземпляра класса <see cref="LocalizedCategoryAttribute"/>.
        /// </summary>
        /// <param name="type">Тип ресурса.</param>
        /// <param name="resourceName">Название ресурса.</param>
        public LocalizedCategoryAttribute(System.Type type, string resourceName)
            : base(resourceName)
        {
            _resourceName = resourceName;
            // The base name is the full name of the given type, so the resources must be embedded
            // under that name in that type's assembly. A null type throws here.
            _resourceManager = new ResourceManager(type.FullName, type.Assembly);
            // Reads a non-public instance field of CategoryAttribute. If no field with that name
            // exists, _field stays null and the reset below is skipped.
            _field = typeof(CategoryAttribute).GetField(ResourceStringDecoder.GetString(1164328923), BindingFlags.Instance | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Получает локализованное имя категории.
        /// </summary>
        public string Category
        {
            // This hides the base Category property rather than overriding it. Code holding a
            // CategoryAttribute reference reads the base value instead.
            get { return _resourceManager.GetString(_resourceName, Resources.Culture); }
        }

        /// <summary>
        /// Получает локализованное название категории.
        /// </summary>
        /// <param name="value">Значение.</param>
        /// <returns>Локализованное название категории.</returns>
        protected override string GetLocalizedString(string value)
        {
            if (_field != null)
            {
                // Writes false into that field on every call, before each lookup.
                _field.SetValue(this, false);
            }

            // Returns null when the resource name is missing for the culture and its fallbacks.
            return _resourceManager.GetString(_resourceName, Resources.Culture);
        }
    }
}
