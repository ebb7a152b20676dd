/*
 * Tracks the fills behind one Position so it can keep the position's AveragePrice and
 * UnrealizedPnL up to date. Process(MyTrade) records a matching fill, and the Volume setter
 * changes the lot count; both then run RecalcPrice followed by RecalcPnL. Process() reprices only
 * the PnL, using the security's current best quotes. The price must be recalculated first because
 * the PnL formula reads AveragePrice.
 */
using System;
using System.Collections.Generic;

namespace OBVENO.DataFeedsCore
{
    /// <summary>
    /// Дополнительная информация к сделкам, формирующим позицию; используется для расчета средней цены позиции и валутно-денежной оценки.
    /// </summary>
    public class WidePositionInfo
    {
        /// <summary>
        /// Signed lot count, copied from Position.Volume in the constructor; its sign selects long,
        /// short or flat PnL.
        /// </summary>
        private int _volume;
        /// <summary>
        /// Recorded fills, newest at index 0.
        /// </summary>
        private readonly List<PositionTrade> _entries = new List<PositionTrade>();
        private Position _position;

        /// <summary>
        /// Создать экземпляр класса <see cref="WidePositionInfo" />.
        /// </summary>
        /// <param name="position">Позиция.</param>
        public WidePositionInfo(Position position)
        {
            if (position == null)
            {
                throw new ArgumentNullException("position");
            }
            SetPosition(position);
            _volume = Position.Volume;
        }

        /// <summary>
        /// Объем позиции в лотах.
        /// </summary>
        public int Volume
        {
            get
            {
                return _volume;
            }
            set
            {
                _volume = value;
                RecalcPrice();
                RecalcPnL();
            }
        }

        /// <summary>
        /// Позиция.
        /// </summary>
        public Position Position
        {
            get
            {
                return _position;
            }
        }

        private void SetPosition(Position value)
        {
            _position = value;
        }

        /// <summary>
        /// Обработать сделку. При обработке будет уточнена средняя цена и валутно-денежная оценка позиции.
        /// </summary>
        /// <param name="newTrade">Новая сделка.</param>
        /// <returns>Обновленность данных сделки.</returns>
        public bool Process(MyTrade newTrade)
        {
            // A fill for a different security or portfolio is ignored and leaves all state
            // unchanged.
            if (newTrade.Security != Position.Security || newTrade.Portfolio != Position.Portfolio)
            {
                return false;
            }
            var entry = new PositionTrade();
            entry.SetIsBuy(newTrade.OrderDirection == OrderDirections.Buy);
            entry.SetPrice(newTrade.Price);
            entry.SetVolume(newTrade.Volume);
            // Inserting at the front lets RecalcPrice walk the fills from newest to oldest.
            _entries.Insert(0, entry);
            RecalcPrice();
            RecalcPnL();
            return true;
        }

        /// <summary>
        /// Обработать (пересчитать) валутно-денежную оценку позиции. 
        /// </summary>
        /// <returns>Удалось ли обновить валутно-денежную оценку.</returns>
        public bool Process()
        {
            // Returns true only when the recalculation actually changed UnrealizedPnL; skipped
            // recalculations return false.
            decimal oldUpl = Position.UnrealizedPnL;
            RecalcPnL();
            return Position.UnrealizedPnL != oldUpl;
        }

        /// <summary>
        /// Volume-weighted average of the newest fills whose signed volumes add up to Volume; if
        /// they never match, every fill is used. Example: Volume 2 with fills buy 1@100 and buy
        /// 1@102 gives 202/2 = 101.
        /// </summary>
        private void RecalcPrice()
        {
            var vol = 0;
            decimal sum = 0;
            decimal sumVol = 0;
            foreach (var entry in _entries)
            {
                // With Volume 0, this breaks at once, so sumVol stays 0 and AveragePrice is left
                // unchanged.
                if (vol == Volume)
                {
                    break;
                }
                vol += entry.GetVolume()*(entry.IsBuy() ? 1 : -1);
                sum += entry.GetPrice()*entry.GetVolume();
                sumVol += entry.GetVolume();
            }
            if (sumVol == 0)
            {
                return;
            }
            Position.AveragePrice = sumVol != 0 ? sum/sumVol : 0;
        }

        /// <summary>
        /// A missing bid or ask (zero) leaves the previous UnrealizedPnL in place.
        /// </summary>
        private void RecalcPnL()
        {
            if (Position.Security.BestBidPrice == 0 || Position.Security.BestAskPrice == 0)
            {
                return;
            }
            // Money per price unit times lots. Example: TickCost 1, TickSize 0.01, Volume 2 gives
            // 200; with bid 101.5 and average 101, the PnL is 0.5*200 = 100.
            decimal mult = Position.Security.TickCost/Position.Security.TickSize*Math.Abs(Volume);
            if (Volume > 0)
            {
                Position.UnrealizedPnL = (Position.Security.BestBidPrice - Position.AveragePrice)*mult;
            }
            else
            {
                if (Volume < 0)
                {
                    Position.UnrealizedPnL = (Position.AveragePrice - Position.Security.BestAskPrice)*mult;
                }
                else
                {
                    Position.UnrealizedPnL = 0;
                }
            }
        }

        /// <summary>
        /// Price, volume and side of one recorded fill.
        /// </summary>
        private sealed class PositionTrade
        {
            private bool _buy;
            private decimal _price;
            private int _volume;

            public bool IsBuy()
            {
                return _buy;
            }

            public void SetIsBuy(bool value)
            {
                _buy = value;
            }

            public decimal GetPrice()
            {
                return _price;
            }

            public void SetPrice(decimal value)
            {
                _price = value;
            }

            public int GetVolume()
            {
                return _volume;
            }

            public void SetVolume(int value)
            {
                _volume = value;
            }
        }
    }
}
