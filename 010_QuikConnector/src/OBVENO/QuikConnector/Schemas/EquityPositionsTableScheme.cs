/*
 * Table layout of five typed fields, all of them registered by the constructor in declaration
 * order.
 */
namespace OBVENO.QuikConnector.Schemas
{
    public class EquityPositionsTableScheme : Scheme
    {
        public static readonly Field ClientCode = new Field(@"Код клиента", typeof (string));
        public static readonly Field DepoName = new Field(@"Название счета депо", typeof (string));
        public static readonly Field Code = new Field(@"Код ц/б", typeof (string));
        /// <summary>
        /// Its name text differs from BeginValue in DerivativePositionsTableScheme, and it is a
        /// different object, so code reading both kinds of positions needs each scheme's own field.
        /// </summary>
        public static readonly Field BeginValue = new Field(@"Входящий остаток", typeof (decimal));
        public static readonly Field CurrentValue = new Field(@"Тек. чист. поз.", typeof (decimal));

        public EquityPositionsTableScheme()
            : base("Кл фонд рынок - Позиции по ц/б")
        {
            AddRange(new[] {ClientCode, DepoName, Code, BeginValue, CurrentValue});
        }
    }
}
