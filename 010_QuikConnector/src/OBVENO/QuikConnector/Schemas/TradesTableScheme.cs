/*
 * Layout of nine typed fields, all registered, with Code, Class and the time fields ahead of
 * Direction, Price and Volume.
 */
using System;

namespace OBVENO.QuikConnector.Schemas
{
    public class TradesTableScheme : Scheme
    {
        public static readonly Field Id = new Field(@"Номер", typeof (Int64));
        public static readonly Field Date = new Field(@"Дата", typeof (DateTime));
        public static readonly Field Time = new Field(@"Время", typeof (TimeSpan));
        public static readonly Field TimeMcs = new Field(@"Мкс", typeof(long));
        public static readonly Field Code = new Field(@"Код ц/б", typeof(string));
        public static readonly Field Class = new Field(@"Код класса", typeof (string));
        public static readonly Field Price = new Field(@"Цена", typeof (decimal));
        public static readonly Field Volume = new Field(@"Кол-во", typeof (decimal));
        /// <summary>
        /// A string here, whereas Direction in the order schemes is an int, so comparisons must
        /// match this type or convert through Message.Get.
        /// </summary>
        public static readonly Field Direction = new Field(@"Направл", typeof (string));

        public TradesTableScheme() : base("Таблица обезлич. сделок")
        {
            AddRange(new[] { Id, Code, Class, Date, Time, TimeMcs, Direction, Price, Volume });
        }
    }
}
