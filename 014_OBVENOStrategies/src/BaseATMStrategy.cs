namespace OBVENO.Strategies
{
	/// <summary>
	/// The ATM strategy base of CustomStrategies under this part's strategy contract.
	/// </summary>
	public abstract class BaseATMStrategy : CustomStrategies.BaseATMStrategy, IStrategy
	{
		IStrategy IStrategy.Clone() => (IStrategy)base.Clone();
	}
}
