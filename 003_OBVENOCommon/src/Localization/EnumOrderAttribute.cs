namespace OBVENO.Common.Localization
{
    using System;

    /// <summary>
    /// Атрибут для определения порядка значений перечислений.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumOrderAttribute : Attribute
    {
        /// <summary>
        /// Инициализирует экземпляр класса <see cref="EnumOrderAttribute"/>.
        /// </summary>
        /// <param name="order">Порядок, в котором расположены значения перечислений.</param>
        public EnumOrderAttribute(int order)
        {
            // Any int is accepted, with no range or uniqueness check, so two fields may share one
            // order value.
            this.Order = order;
        }

        /// <summary>
        /// Получает порядок, в котором расположены значения перечислений.
        /// </summary>
        public int Order { get; private set; }
    }
}
