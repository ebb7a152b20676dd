/*
 * Base for the indicator settings classes: keeps panel height and position, a legend switch, and
 * an OnChange event that subclasses raise through CreateEvent after each property change. Clone
 * returns a shallow copy.
 */
using System;

namespace SyveFen.Indicators.IndicatorsParameters
{
    public class IndicatorSettings : BaseIndicatorSettings
    {
        public int Height = 60;

        public int PanelN;

        public bool _showLegend = true;

        /// <summary>
        /// Backing delegate for OnChange; the accessors below update it by compare-and-swap instead
        /// of a lock.
        /// </summary>
        private EventHandler onChange;

        public event EventHandler OnChange
        {
            add
            {
                var eventHandler = onChange ;
                EventHandler eventHandler2;
                // Retries when another thread replaced onChange between the read and the exchange,
                // so a concurrent subscription is not lost.
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref onChange, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
            remove
            {
                var eventHandler = onChange;
                EventHandler eventHandler2;
                do
                {
                    eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref onChange, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }

        public void CreateEvent()
        {
            // With no subscribers this does nothing.
            if (onChange != null)
            {
                onChange(this, new EventArgs());
            }
        }

        public IndicatorSettings Clone()
        {
            // MemberwiseClone copies the onChange delegate too, so the clone notifies the same
            // subscribers the original had when it was cloned.
            return (IndicatorSettings)MemberwiseClone();
        }
    }
}
