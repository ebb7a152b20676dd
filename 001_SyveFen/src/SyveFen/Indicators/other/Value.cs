/*
 * Holds one bar's plotted number with its color, line-start flag, gradient rates and an optional
 * attached object such as a PriceBar. ToString uses the invariant culture, so the decimal
 * separator does not depend on the machine's locale.
 */
using System.Drawing;
using System.Globalization;

namespace SyveFen.Indicators.other
{
    public class Value
    {
        public bool IsStartOfLine;

        public double value;

        public int GradientRate = 30;

        public int CLusterGradientRate = 70;

        public Color Color = Color.Red;

        public object AdditionalObj;

        public override string ToString()
        {
            return this.value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
