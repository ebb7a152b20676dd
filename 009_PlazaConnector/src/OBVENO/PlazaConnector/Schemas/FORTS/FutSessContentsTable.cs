/*
 * FORTS instrument schema on the FutInfo stream, which FutSessionsTable also uses; it defines
 * thirteen Field objects and adds them in declaration order. All are created during static
 * initialization, so one unrecognized type string among them makes the whole class unusable with
 * TypeInitializationException.
 */
using System.Text;

namespace OBVENO.PlazaConnector.Schemas.FORTS
{
	public class FutSessContentsTable : Scheme
	{
		public static readonly Field Session = new Field(ResourceStrings.GetString(-1381754144), ResourceStrings.GetString(-1381754061));
		/// <summary>
		/// IsinId keeps the name and type entries used across the FORTS tables; Isin below is a
		/// different field with its own name entry and the type entry it shares with ShortIsin.
		/// </summary>
		public static readonly Field IsinId = new Field(ResourceStrings.GetString(-1381754111), ResourceStrings.GetString(-1381754061));
		public static readonly Field ShortIsin = new Field(ResourceStrings.GetString(-1381754662), ResourceStrings.GetString(-1381754679));
		public static readonly Field Isin = new Field(ResourceStrings.GetString(-1381754633), ResourceStrings.GetString(-1381754679));
		public static readonly Field Name = new Field(ResourceStrings.GetString(-1381754628), ResourceStrings.GetString(-1381754647));
		/// <summary>
		/// LimitDown, LimitUp, MinStep, StepPrice and LastCl share one type entry; RoundTo, State
		/// and Multileg use the entry Field tests for Int.
		/// </summary>
		public static readonly Field LimitDown = new Field(ResourceStrings.GetString(-1381754857), ResourceStrings.GetString(-1381754217));
		public static readonly Field LimitUp = new Field(ResourceStrings.GetString(-1381754874), ResourceStrings.GetString(-1381754217));
		public static readonly Field RoundTo = new Field(ResourceStrings.GetString(-1381754825), ResourceStrings.GetString(-1381754061));
		public static readonly Field MinStep = new Field(ResourceStrings.GetString(-1381754847), ResourceStrings.GetString(-1381754217));
		public static readonly Field StepPrice = new Field(ResourceStrings.GetString(-1381754798), ResourceStrings.GetString(-1381754217));
		public static readonly Field LastCl = new Field(ResourceStrings.GetString(-1381754815), ResourceStrings.GetString(-1381754217));
		public static readonly Field State = new Field(ResourceStrings.GetString(-1381754763), ResourceStrings.GetString(-1381754061));
		public static readonly Field Multileg = new Field(ResourceStrings.GetString(-1381754783), ResourceStrings.GetString(-1381754061));
		public FutSessContentsTable() : base(SchemeType.FutSessContents, OBVENO.PlazaConnector.Schemas.Stream.FutInfo, ResourceStrings.GetString(-1381754718), ResourceStrings.GetString(-1381753874)) => AddRange(new Field[13]
		{
			Session,
			IsinId,
			ShortIsin,
			Isin,
			Name,
			LimitDown,
			LimitUp,
			RoundTo,
			MinStep,
			StepPrice,
			LastCl,
			State,
			Multileg
		});
	}
}
