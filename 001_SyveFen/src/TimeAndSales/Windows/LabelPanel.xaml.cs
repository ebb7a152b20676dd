/*
 * Loads this user control's markup once from a component resource and keeps references to twelve
 * labels from it. While loading, WPF calls Connect once per connection id, and ids 1 to 12 each
 * store the delivered element in the matching label field. The contentLoaded flag stops
 * InitializeComponent from loading twice.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace TimeAndSales.Windows
{
	public sealed class LabelPanel : UserControl, System.Windows.Markup.IComponentConnector
	{
		public LabelPanel()
		{
			// LoadComponent calls Connect before returning, so every label field is set by the
			// time the constructor finishes.
			InitializeComponent();
		}

		[System.Diagnostics.DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (contentLoaded)
			{
				return;
			}

			contentLoaded = true;
			var resourceLocator = new System.Uri(ResourceStrings.aba(-1745259901), System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocator);
		}

		[System.Diagnostics.DebuggerNonUserCode]
		internal System.Delegate
			CreateHandler(System.Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			var i = connectionId;
			// A target that is not a Label throws InvalidCastException on the cast.
			switch (i)
			{
				case 1:
					LabelOne = (Label) target;
					break;
				case 2:
					LabelTwo = (Label) target;
					break;
				case 3:
					LabelThree = (Label) target;
					break;
				case 4:
					LabelFour = (Label) target;
					break;
				case 5:
					LabelFive = (Label) target;
					break;
				case 6:
					LabelSix = (Label) target;
					break;
				case 7:
					LabelSeven = (Label) target;
					break;
				case 8:
					LabelEight = (Label) target;
					break;
				case 9:
					LabelNine = (Label) target;
					break;
				case 10:
					LabelTen = (Label) target;
					break;
				case 11:
					LabelEleven = (Label) target;
					break;
				case 12:
					LabelTwelve = (Label) target;
					break;
				// Any id outside 1 to 12 sets contentLoaded, so a later InitializeComponent call
				// returns without loading.
				default:
					contentLoaded = true;
					break;
			}
		}

		internal Label LabelOne;

		internal Label LabelTwo;

		internal Label LabelThree;

		internal Label LabelFour;

		internal Label LabelFive;

		internal Label LabelSix;

		internal Label LabelSeven;

		internal Label LabelEight;

		internal Label LabelNine;

		internal Label LabelTen;

		internal Label LabelEleven;

		internal Label LabelTwelve;

		private bool contentLoaded;
	}
}
