/*
 * Stop-order layout of seventeen typed fields, all registered and led by TransactionId and Id;
 * TriggerPrice comes before Price in the list.
 */
using System;

namespace OBVENO.QuikConnector.Schemas
{
    public class StopOrdersTableScheme : Scheme
    {
        public static readonly Field Id = new Field(@"Номер", typeof (Int64));
        public static readonly Field Code = new Field(@"Код ц/б", typeof(string));
        public static readonly Field Class = new Field(@"Код класса", typeof (string));
        public static readonly Field Price = new Field(@"Цена", typeof(decimal));
        public static readonly Field TriggerPrice = new Field(@"Цена активации", typeof (decimal));
        public static readonly Field Volume = new Field(@"Кол-во", typeof (decimal));
        public static readonly Field Balance = new Field(@"Остаток", typeof (decimal));
        public static readonly Field Direction = new Field(@"B/S", typeof (int));
        public static readonly Field State = new Field(@"Статус", typeof (int));
        public static readonly Field PlaceTime = new Field(@"Время выставления", typeof (TimeSpan));
        public static readonly Field ExpiryDate = new Field(@"Дата экспирации", typeof (DateTime));
        public static readonly Field Comment = new Field(@"Комментарий", typeof (string));
        public static readonly Field TransactionId = new Field(@"Транзакц cтратег", typeof (Int64));
        /// <summary>
        /// Date is a DateTime and PlaceTime a TimeSpan, and unlike OrdersTableScheme there is no
        /// microsecond field beside the time.
        /// </summary>
        public static readonly Field Date = new Field(@"Дата присвоения номера", typeof (DateTime));

        public static readonly Field ClientCode = new Field(@"Код клиента", typeof (string));

        /// <summary>
        /// As in OrdersTableScheme, the simple name Type inside this class means this Field, so
        /// System.Type must be written out in full here.
        /// </summary>
        public static readonly Field Type = new Field(@"Тип стоп-заявки", typeof (string));
        /// <summary>
        /// Typed string, while MyTradesTableScheme.OrderId is Int64 with different name text;
        /// Get&lt;long&gt; still converts a stored "123" to 123 through Convert.ChangeType.
        /// </summary>
        public static readonly Field OrderId = new Field(@"Номер связанной заявки", typeof (string));

        public StopOrdersTableScheme() : base("Стоп-заявки")
        {
            AddRange(new[] { TransactionId, Id, ClientCode, Code, Class, TriggerPrice, Price, Volume, Balance, Direction, Type, State, Date, PlaceTime, ExpiryDate, Comment, OrderId });
        }
    }
}
