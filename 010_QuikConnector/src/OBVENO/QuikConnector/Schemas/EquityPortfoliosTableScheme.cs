/*
 * Table layout whose constructor registers ClientCode, CurrentValue and PnL, in that order.
 */
namespace OBVENO.QuikConnector.Schemas
{
    public class EquityPortfoliosTableScheme : Scheme
    {
        public static readonly Field ClientCode = new Field(@"Код клиента", typeof (string));
        public static readonly Field BeginValue = new Field(@"Входящ. денеж. средства", typeof (decimal));
        public static readonly Field CurrentValue = new Field(@"Тек. чистые активы", typeof (decimal));
        public static readonly Field Leverage = new Field(@"Плечо", typeof (decimal));
        public static readonly Field LimitType = new Field(@"Тип лимита", typeof (string));
        /// <summary>
        /// Typed decimal, but Message.Get converts to the caller's type argument and never consults
        /// Field.Type, so this declared type is not enforced on reads.
        /// </summary>
        public static readonly Field PnL = new Field(@"Вар. маржа", typeof (decimal));

        public EquityPortfoliosTableScheme() : base("Кл фонд рынок - Деньги")
        {
            AddRange(new[] {ClientCode, CurrentValue, PnL});
        }
    }
}
