/*
 * FORTS margin schema on the Vm stream with four fields, added in declaration order.
 */
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.FORTS
{
	public class FutMarginTable : Scheme
	{
		public static readonly Field Session = new Field(ResourceStrings.GetString(-1381754144), ResourceStrings.GetString(-1381754061));
		public static readonly Field IsinId = new Field(ResourceStrings.GetString(-1381754111), ResourceStrings.GetString(-1381754061));
		/// <summary>
		/// This type entry is not one that Field tests on its own, so it must begin with one of
		/// Field's recognized prefixes or class initialization throws.
		/// </summary>
		public static readonly Field ClientCode = new Field(ResourceStrings.GetString(-1381754444), ResourceStrings.GetString(-1381754454));
		public static readonly Field Vm = new Field(ResourceStrings.GetString(-1381754415), ResourceStrings.GetString(-1381754217));
		public FutMarginTable() : base(SchemeType.FutMargin, OBVENO.PlazaConnector.Schemas.Stream.Vm, ResourceStrings.GetString(-1381754487), ResourceStrings.GetString(-1381753874)) => AddRange(new Field[4]
		{
			Session,
			IsinId,
			ClientCode,
			Vm
		});
	}
}
