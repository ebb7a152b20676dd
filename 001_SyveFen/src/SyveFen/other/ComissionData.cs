/*
 * WPF dependency object that pairs an instrument name with a commission value so both can be bound
 * and change-notified through the property system. The CLR properties only forward to GetValue and
 * SetValue on the registered properties.
 */
namespace SyveFen.other
{
    using System.Windows;

    public class ComissionData : DependencyObject
    {
        // Properties
        public string Instrument
        {
            get
            {
                return (string) this.GetValue(GameNameProperty);
            }
            set
            {
                this.SetValue(GameNameProperty, value);
            }
        }

        public decimal ComissionValue
        {
            get
            {
                return (decimal) this.GetValue(ComissionProperty);
            }
            set
            {
                this.SetValue(ComissionProperty, value);
            }
        }

        // Fields
        public static readonly DependencyProperty GameNameProperty = DependencyProperty.Register("Instrument", typeof(string), typeof(ComissionData), new UIPropertyMetadata(null));
        /// <summary>
        /// The default is decimal zero and the stored value must be a decimal, because the getter
        /// casts it back directly; Instrument is registered with a default of null.
        /// </summary>
        public static readonly DependencyProperty ComissionProperty = DependencyProperty.Register("ComissionValue", typeof(decimal), typeof(ComissionData), new UIPropertyMetadata(default(decimal)));
    }
}
