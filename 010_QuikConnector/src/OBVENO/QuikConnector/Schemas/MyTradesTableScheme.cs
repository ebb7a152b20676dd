/*
 * Nine-field layout, all registered by the constructor; a trade's moment is split across Date
 * (DateTime), Time (TimeSpan) and TimeMcs (int).
 */
using System;

namespace OBVENO.QuikConnector.Schemas
{
    public class MyTradesTableScheme : Scheme
    {
        public static readonly Field Id = new Field(@"Номер сделки", typeof (Int64));
        public static readonly Field OrderId = new Field(@"Номер заявки", typeof (Int64));
        public static readonly Field Code = new Field(@"Код ц/б", typeof(string));
        public static readonly Field Class = new Field(@"Код класса", typeof (string));
        public static readonly Field Date = new Field(@"Дата", typeof (DateTime));
        public static readonly Field Time = new Field(@"Время", typeof (TimeSpan));
        /// <summary>
        /// Typed int here but long in TradesTableScheme.TimeMcs; Message.Get converts to whatever T
        /// the caller asks for, so the declared type does not limit reads.
        /// </summary>
        public static readonly Field TimeMcs = new Field(@"Мкс", typeof (int));
        public static readonly Field Price = new Field(@"Цена", typeof (decimal));
        public static readonly Field Volume = new Field(@"Кол-во", typeof (decimal));

        public MyTradesTableScheme() : base("Мои cделки")
        {
            AddRange(new[] { Id, OrderId, Code, Class, Date, Time, TimeMcs, Price, Volume });
        }
    }
}
