/*
 * Holds the two bars and two price indexes of a pressed crosshair with delta and volume, and
 * formats a two-line tooltip of bar and tick distance.
 */
namespace SyveFen.DrawingObjects
{
    using System;

    using SyveFen.Chartingg;

    using Environment = System.Environment;
    
    public class PressedCrossHair
    {
        private readonly TimeAndSalesSettings _parameters;
        
        public int FirstBar;
        public int SecondBar;
        public int FirstPrice;
        public int SecondPrice;
        public bool Pressed;
        public int Delta;
        public int Volume;

        public PressedCrossHair(TimeAndSalesSettings parameters)
        {
            _parameters = parameters;
        }

        public int Bars
        {
            get { return Math.Abs(FirstBar - SecondBar); }
        }

        /// <summary>
        /// Order of the two points does not matter: prices 10 and 4 give 6.
        /// </summary>
        public int Ticks
        {
            get { return Math.Abs(FirstPrice - SecondPrice); }
        }

        public string ToolTip
        {
            get
            {
                // The price distance is formatted with _parameters.fontName used as the format
                // string.
                return string.Format("{0}" + Environment.NewLine + "{1}t | delta {2} | volume {3}", Bars,
                                     string.Format(_parameters.fontName, Ticks*_parameters.minPriceStep), Delta, Volume);
            }
        }
    }
}
