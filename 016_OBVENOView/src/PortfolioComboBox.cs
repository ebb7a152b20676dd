using System.Windows.Controls;

namespace OBVENO.View
{
	/// <summary>
	/// A combo box of portfolios; <see cref="AccountId"/> is the AccountID of the selected one.
	/// </summary>
	public class PortfolioComboBox : ComboBox
	{
		public PortfolioComboBox()
		{
			DisplayMemberPath = "AccountID";
			SelectedValuePath = "AccountID";
		}

		public string AccountId => SelectedValue as string;
	}
}
