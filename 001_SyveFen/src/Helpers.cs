/*
 * Formats order text from a direction word, an order-type suffix and a price, taking the trigger
 * price for stop kinds. VolumeTracker follows the smallest volume left at a market-depth level
 * across updates. The text helpers only read the order, while VolumeTracker keeps the last update
 * it saw so it can measure drops between calls, so updates must reach it in arrival order.
 */
using System;

using OBVENO.DataFeedsCore;
using OBVENO.Types;
using SyveFen.Properties;


    public static class OrderTextExtensions
    {
        /// <summary>
        /// For sells the direction text is replaced rather than appended to. Stop and StopLimit
        /// show TriggerPrice; other types show Price, and only Limit gets a suffix. The text, the
        /// price and the quantity still to fill fill the s_P_Q format.
        /// </summary>
        public static string GetOrderDescription(this Order o)
        {
            var text = ResourceStrings.LookupString(-1879493883);
            var price = o.Price;

            if (o.Direction == OrderDirections.Sell)
                text = ResourceStrings.LookupString(-1879493878);

            if (o.Type == OrderTypes.Limit)
                text = text + ResourceStrings.LookupString(-1879493890);
            else if (o.Type == OrderTypes.Stop)
            {
                text = text + ResourceStrings.LookupString(-1879493918);
                price = o.TriggerPrice;
            }
            else if (o.Type == OrderTypes.StopLimit)
            {
                text = text + ResourceStrings.LookupString(-1879493929);
                price = o.TriggerPrice;
            }

            return string.Format(Resources.s_P_Q, text, price, o.QuantityToFill);
        }

        /// <summary>
        /// Builds the same wording from loose values. For Market it returns the Mit format with
        /// only the direction and ignores p, and types without a case fall through with the
        /// direction text alone.
        /// </summary>
        public static string GetOrderDescription(OrderDirections d, OrderTypes t, decimal p)
        {
            var text = ResourceStrings.LookupString(-1879493883);

            if (d == OrderDirections.Sell)
                text = ResourceStrings.LookupString(-1879493878);

            if (t == OrderTypes.Limit)
                text = text + ResourceStrings.LookupString(-1879493890);
            else if (t == OrderTypes.Stop)
                text = text + ResourceStrings.LookupString(-1879493918);
            else if (t == OrderTypes.StopLimit)
                text = text + ResourceStrings.LookupString(-1879493929);
            else if (t == OrderTypes.Market)
                return string.Format(Resources.Mit, d);

            return string.Format(Resources.sP, text, p);
        }

        /// <summary>
        /// Chooses the text and price the same way as GetOrderDescription, but formats them with
        /// snP and leaves out the quantity.
        /// </summary>
        public static string GetOrderSummary(this Order o)
        {
            var text = ResourceStrings.LookupString(-1879493883);
            var price = o.Price;

            if (o.Direction == OrderDirections.Sell)
                text = ResourceStrings.LookupString(-1879493878);

            if (o.Type == OrderTypes.Limit)
                text = text + ResourceStrings.LookupString(-1879493890);
            else if (o.Type == OrderTypes.Stop)
            {
                text = text + ResourceStrings.LookupString(-1879493918);
                price = o.TriggerPrice;
            }
            else if (o.Type == OrderTypes.StopLimit)
            {
                text = text + ResourceStrings.LookupString(-1879493929);
                price = o.TriggerPrice;
            }

            return string.Format(Resources.snP, text, price);
        }

        /// <summary>
        /// Only lastPrice is used; the order itself is not read.
        /// </summary>
        public static string FormatPrice(this Order o, decimal lastPrice)
        {
            var str = Resources.Last0;
            var num = lastPrice;

            return string.Format(str, num);
        }
    }



    public sealed class VolumeTracker
    {
        public Order Order;
        OBVENOMarketDepthEventArgs _level2;

        /// <summary>
        /// -1 means no update has been seen yet, and setting it back to -1 makes the next update
        /// start afresh.
        /// </summary>
        public decimal MinimumVolume = -1;

        public void Update(OBVENOMarketDepthEventArgs l2)
        {
            // A first update, or one showing less volume than the current minimum, sets the
            // minimum directly. Otherwise a fall from the previous update's volume is subtracted
            // from the minimum, floored at 0, and a rise changes nothing. With minimum 30,
            // previous volume 50 and new volume 45, the minimum becomes 25.
            if (MinimumVolume == -1 || MinimumVolume > l2.Volume)
                MinimumVolume = l2.Volume;

            else if (_level2 != null)
            {
                var x = _level2.Volume - l2.Volume;
                if (x > 0)
                {
                    MinimumVolume = Math.Max(0, MinimumVolume - x);
                }
            }

            // The update is stored after the comparison, so the next call measures its drop
            // against this one.
            _level2 = l2;
        }
    }
