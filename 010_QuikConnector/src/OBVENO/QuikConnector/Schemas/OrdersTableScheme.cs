/*
 * Lays out an orders table as typed Field objects, registered in the order of the constructor's
 * array and starting with TransactionId and Id. Times are TimeSpan values, each with a separate
 * int microsecond field beside it.
 */
using System;

namespace OBVENO.QuikConnector.Schemas
{
    public class OrdersTableScheme : Scheme
    {
        public static readonly Field Id = new Field(@"Номер", typeof (Int64));
        public static readonly Field Code = new Field(@"Код ц/б", typeof(string));
        public static readonly Field Class = new Field(@"Код класса", typeof (string));
        public static readonly Field Price = new Field(@"Цена", typeof(decimal));
        public static readonly Field Volume = new Field(@"Кол-во", typeof (decimal));
        public static readonly Field Balance = new Field(@"Остаток", typeof (decimal));
        public static readonly Field Direction = new Field(@"B/S", typeof (int));
        public static readonly Field State = new Field(@"Статус", typeof (int));
        public static readonly Field PlaceTime = new Field(@"Время выставления", typeof (TimeSpan));
        public static readonly Field PlaceTimeMcs = new Field(@"Мкс выставления", typeof(int));
        public static readonly Field CancelTime = new Field(@"Время снятия", typeof (TimeSpan));
        public static readonly Field CancelTimeMcs = new Field(@"Мкс снятия", typeof (int));
        public static readonly Field DepoName = new Field(@"Cчет", typeof (string));
        /// <summary>
        /// Inside this class the simple name Type resolves to this static Field rather than to
        /// System.Type; typeof(...) is unaffected, but new code here that needs the type must write
        /// System.Type in full.
        /// </summary>
        public static readonly Field Type = new Field(@"Тип заявки", typeof (string));
        public static readonly Field ExpiryDate = new Field(@"Дата экспирации", typeof (DateTime));
        public static readonly Field Comment = new Field(@"Комментарий", typeof (string));
        public static readonly Field TransactionId = new Field(@"Транзакц cтратег", typeof (Int64));
        public static readonly Field Date = new Field(@"Дата присвоения номера", typeof (DateTime));

        /// <summary>
        /// Its name text matches ClientCode in the other schemes, yet it is a distinct object, so a
        /// Message keyed with it can be read only through OrdersTableScheme.ClientCode.
        /// </summary>
        public static readonly Field ClientCode = new Field(@"Код клиента", typeof (string));

        public OrdersTableScheme() : base("Заявки")
        {
            AddRange(new[] { TransactionId, Id, ClientCode, Code, Class, Price, Volume, Balance, Direction, State, Date, PlaceTime, PlaceTimeMcs, ExpiryDate, Type, Comment});
        }
    }
}
