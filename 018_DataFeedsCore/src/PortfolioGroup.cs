namespace OBVENO.DataFeedsCore
{
	/// <summary>
	/// One account of a grouped portfolio: its id, the group's own account id and the lot multiplier.
	/// </summary>
	public class PortfolioGroup
	{
		public string AccountId { get; set; }

		public string ParentAccountId { get; set; }

		public int Ratio { get; set; } = 1;

		public override string ToString() => AccountId + " x" + Ratio;
	}
}
