/*
 * Layout of fifteen typed fields, all of them registered; the constructor sets a registration
 * order that differs from declaration order and opens with ShortName and ClassName.
 */
namespace OBVENO.QuikConnector.Schemas
{
    public class SecuritiesTableScheme : Scheme
    {
        public static readonly Field Name = new Field(@"Инструмент", typeof (string));
        public static readonly Field Code = new Field(@"Код ц/б", typeof(string));
        public static readonly Field Class = new Field(@"Код класса", typeof (string));
        public static readonly Field ShortName = new Field(@"Сокр.наименование", typeof (string));
        public static readonly Field ClassName = new Field(@"Наименование класса", typeof(string));
        public static readonly Field Status = new Field(@"Состояние", typeof (string));
        /// <summary>
        /// LotSize, TickSize, TickCost and the price limits are decimal, so Get&lt;decimal&gt;
        /// reads them without narrowing. If a stored decimal is 2.5m, Get&lt;int&gt; returns 2,
        /// because Convert rounds to the nearest even number.
        /// </summary>
        public static readonly Field LotSize = new Field(@"Размер лота", typeof(decimal));
        public static readonly Field TickSize = new Field(@"Шаг цены", typeof(decimal));
        public static readonly Field TickCost = new Field(@"Стоимость шага цены", typeof(decimal));
        public static readonly Field MinPrice = new Field(@"Мин. цена", typeof(decimal));
        public static readonly Field MaxPrice = new Field(@"Макс. цена", typeof(decimal));
        public static readonly Field BestBid = new Field(@"Лучшая цена спроса", typeof(decimal));
        public static readonly Field BestAsk = new Field(@"Лучшая цена предложения", typeof(decimal));
        public static readonly Field BestBidVolume = new Field(@"Кол-во в лучшем спросе", typeof(decimal));
        public static readonly Field BestAskVolume = new Field(@"Кол-во в лучшем предложении", typeof(decimal));

        public SecuritiesTableScheme() : base("Инструменты")
        {
            // The order of this array, not the declarations above, fixes the scheme's list order;
            // each best bid and ask sits next to its volume field.
            AddRange(new[]
                {   
                    ShortName, 
                    ClassName, 
                    Name, 
                    Code, 
                    Class,
                    Status, 
                    LotSize, 
                    TickSize, 
                    TickCost, 
                    BestBid, 
                    BestBidVolume,
                    BestAsk,
                    BestAskVolume,
                    MinPrice,
                    MaxPrice 
                });
        }
    }

}
