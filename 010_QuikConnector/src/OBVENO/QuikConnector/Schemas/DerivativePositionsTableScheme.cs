/*
 * Table layout of four typed fields, each registered by the constructor in the order given.
 */
namespace OBVENO.QuikConnector.Schemas
{
    public class DerivativePositionsTableScheme : Scheme
    {
        /// <summary>
        /// Its name text matches ClientCode in the portfolios scheme, but this is a separate
        /// object; Message keys compare by reference, so the two are not interchangeable.
        /// </summary>
        public static readonly Field ClientCode = new Field(@"Код клиента", typeof (string));
        public static readonly Field Code = new Field(@"Код ц/б", typeof (string));
        public static readonly Field BeginValue = new Field(@"Вход. остаток", typeof (decimal));
        public static readonly Field CurrentValue = new Field(@"Тек. чист. поз.", typeof (decimal));

        public DerivativePositionsTableScheme() : base("Кл срочный рынок - Позиции по счету")
        {
            AddRange(new[] {ClientCode, Code, BeginValue, CurrentValue});
        }
    }
}
