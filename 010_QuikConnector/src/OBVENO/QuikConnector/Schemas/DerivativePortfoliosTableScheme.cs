/*
 * Describes one table by a name string and an ordered list of typed Field objects; the static
 * fields are the keys a Message for this table is read with.
 */
namespace OBVENO.QuikConnector.Schemas
{
    public class DerivativePortfoliosTableScheme : Scheme
    {
        public static readonly Field ClientCode = new Field(@"Код клиента", typeof (string));
        public static readonly Field LimitValue = new Field(@"Лимит откр.поз", typeof (decimal));
        public static readonly Field CurrentValue = new Field(@"Тек. чист. поз.", typeof (decimal));
        public static readonly Field Margin = new Field(@"Вариац. маржа", typeof (decimal));
        public static readonly Field MarginFixed = new Field(@"Накоп. доход", typeof (decimal));
        public static readonly Field LimitType = new Field(@"Тип лимита", typeof (string));

        public DerivativePortfoliosTableScheme()
            : base("Кл срочный рынок - Динамика по счету")
        {
            // Each new instance adds the same shared static Field objects, so rows from any
            // instance are read with DerivativePortfoliosTableScheme.ClientCode and its siblings.
            AddRange(new[] {ClientCode, CurrentValue, Margin, MarginFixed, LimitType});
        }
    }
}
