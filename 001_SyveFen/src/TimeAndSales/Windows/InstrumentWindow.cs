/*
 * Lets the user pick an instrument from a group tree, a favourites list or a search box, then
 * hands it to the host observer or opens a new window of the requested kind for it. The Open
 * button, double-clicks and Enter all go through OpenSelected, which checks activation and
 * resolves a continuous instrument to its original before calling Subscribe. An instrument that is
 * already subscribed opens at once. Otherwise it is kept in pendingInstrument until
 * GetDataFinished fires. OpenInstrument always ends by closing this window, and closing saves the
 * favourites.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using ChartWindows;
using ChartWindows;

namespace TimeAndSales.Windows
{
    public sealed partial class InstrumentWindow : Window
    {
		/// <summary>
		/// Set only by the first constructor; when present, the chosen instrument goes to this
		/// observer instead of into a new window.
		/// </summary>
		private readonly IInstrumentObserver chartHost;
		/// <summary>
		/// Becomes true once a continuous instrument has been swapped for its original, and is
		/// passed on to the host or chart window.
		/// </summary>
		private bool continuousSelected;
		/// <summary>
		/// Chooses which window OpenInstrument creates when there is no chartHost.
		/// </summary>
		private readonly SyveFen.ViewModel.Support.WindowType windowKind;
		/// <summary>
		/// Links Subscribe to Instrument_EndSubscription, which reads it when the data arrives.
		/// </summary>
		private Instrument2 pendingInstrument;
		private InstrumentsViewModel viewModel;

		public InstrumentWindow(IInstrumentObserver host) {
			this.chartHost = host;
			this.Setup();
		}

		public InstrumentWindow(SyveFen.ViewModel.Support.WindowType kind) {
			this.windowKind = kind;
			this.Setup();
		}

		/// <summary>
		/// Shared by both constructors; making the view model the DataContext is what lets the
		/// bindings resolve.
		/// </summary>
		private void Setup() {
			InitializeComponent();
			this.Icon = (ImageSource)MainWindow.LoadIconFrame();
			this.viewModel = new InstrumentsViewModel();
			this.DataContext = this.viewModel;
		}

		private void OpenButton_Click(object sender, RoutedEventArgs e) {
			this.OpenSelected();
		}

		/// <summary>
		/// Stops with a message box when the session is not activated. Does nothing without a
		/// selection, or when a continuous instrument has no original.
		/// </summary>
		private void OpenSelected() {
			if (!AppSession.IsActivated()) {
				OBVENO.View.WPFMessageBox.WPFMessageBox.Show(StringTable.aba(-1745235511), StringTable.aba(-1745235461), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			Instrument2 instrument = this.viewModel.SelectedInstrument;
			if (instrument == null)
				return;
			if (instrument.Continuous) {
				instrument = instrument.GetOriginal();
				if (instrument == null)
					return;
				this.continuousSelected = true;
			}
			this.Subscribe(instrument);
			MainWindow.ReconnectIfNeeded(true);
		}

		/// <summary>
		/// Only group nodes are acted on. The selection moves to the first instrument in the group
		/// whose IsCurrent is true, or to null if there is none.
		/// </summary>
		private void GroupTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
			InstrumentGroup group;
			if ((group = e.NewValue as InstrumentGroup) != null) {
				this.viewModel.SelectedInstrumentsGroup = group;
				InstrumentsViewModel model = this.viewModel;
				IEnumerable<Instrument2> groupInstruments = group.GroupInstruments;
				model.SelectedInstrument = groupInstruments.ToList<Instrument2>().Find(IsCurrentContract);
			}
		}

		/// <summary>
		/// The selection follows the moved item, so repeated clicks keep moving it. For example,
		/// index 3 moves and the selection becomes 2; index 0 is left alone.
		/// </summary>
		private void MoveUp_Click(object sender, RoutedEventArgs e) {
			if (this.GroupList.SelectedIndex == -1)
				return;
			int index = this.GroupList.SelectedIndex;
			if (index > 0) {
				this.viewModel.MoveFavouriteUp(index);
				this.GroupList.SelectedIndex = index - 1;
			}
		}

		/// <summary>
		/// The last item can't move down: with 5 items, index 4 is not moved.
		/// </summary>
		private void MoveDown_Click(object sender, RoutedEventArgs e) {
			if (this.GroupList.SelectedIndex == -1)
				return;
			int index = this.GroupList.SelectedIndex;
			if (index < this.GroupList.Items.Count - 1) {
				this.viewModel.MoveFavouriteDown(index);
				this.GroupList.SelectedIndex = index + 1;
			}
		}

		private void Subscribe(Instrument2 instrument) {
			// An already subscribed instrument opens at once.
			if (instrument.IsSubscribed) {
				this.OpenInstrument(instrument);
				return;
			}
			// The handler is attached before the subscription request is sent, and the instrument
			// is recorded for the callback.
			this.SetStatus(StringTable.aba(-1745256634));
			this.pendingInstrument = instrument;
			instrument.GetDataFinished += this.Instrument_EndSubscription;
			AppSession.GetSoundPlayer().SubscribeInstrument(instrument.InstrumentId);
		}

		/// <summary>
		/// Detaches itself so that a later GetDataFinished cannot open the instrument a second
		/// time.
		/// </summary>
		private void Instrument_EndSubscription() {
			this.pendingInstrument.GetDataFinished -= this.Instrument_EndSubscription;
			this.SetStatus(StringTable.aba(-1745256605));
			this.OpenInstrument(this.pendingInstrument);
		}

		/// <summary>
		/// Posts the update through the Dispatcher so it can be called off the UI thread. Any
		/// exception raised while scheduling is swallowed.
		/// </summary>
		private void SetStatus(string message) {
			try {
				this.Dispatcher.BeginInvoke((Action)(() => this.StatusLabel.Content = (object)message));
			} catch (Exception) {
			}
		}

		/// <summary>
		/// All work is posted to the Dispatcher. Without a host, each matching WindowType creates,
		/// shows and registers its window in a MainWindow collection, except the TapeVizualizer
		/// window, which is not added to any. When no kind matches, the window only closes.
		/// </summary>
		private void OpenInstrument(Instrument2 instrument) {
			if (this.chartHost != null) {
				this.Dispatcher.BeginInvoke((Action)(() => {
					this.chartHost.UpdateInstrument(instrument, this.continuousSelected);
					this.Close();
				}));
			} else {
				this.Dispatcher.BeginInvoke((Action)(() => {
					if (this.windowKind == SyveFen.ViewModel.Support.WindowType.Chart) {
						ChartWindow chartWindow = new ChartWindow(instrument, null, null, this.continuousSelected);
						chartWindow.HideMainMenu();
						chartWindow.Show();
						MainWindow.ConnectionProfiles.Add(chartWindow);
					}
					if (this.windowKind == SyveFen.ViewModel.Support.WindowType.AllPrice) {
						AllPriceWindow allPriceWindow = new AllPriceWindow(instrument, null);
						allPriceWindow.Show();
						MainWindow.AllPriceWindows.Add(allPriceWindow);
					}
					if (this.windowKind == SyveFen.ViewModel.Support.WindowType.TickCluster) {
						TickClusterWindow tickWindow = new TickClusterWindow(instrument, (SyveFen.TickWindowSetting) null);
						tickWindow.Show();
						// InitializeChart runs after Show, not before.
						tickWindow.InitializeChart();
						MainWindow.SecurityGroups.Add(tickWindow);
					}
					if (this.windowKind == SyveFen.ViewModel.Support.WindowType.Tape) {
						TapeWindow tapeWindow = new TapeWindow();
						tapeWindow.BindInstrument(instrument, (SyveFen.TapeWindowSetting) null);
						tapeWindow.Show();
						MainWindow.OpenWindows.Add(tapeWindow);
					}
					if (this.windowKind == SyveFen.ViewModel.Support.WindowType.SmartDom) {
						TradingDomWindow priceWindow = new TradingDomWindow(instrument, null);
						priceWindow.Show();
						MainWindow.ConnectorItems.Add(priceWindow);
					}
					if (this.windowKind == SyveFen.ViewModel.Support.WindowType.SpreadTape) {
						SpreadTapeWindow spreadTapeWindow = new SpreadTapeWindow(instrument, (SyveFen.SpreadTapeWindowSettings) null);
						spreadTapeWindow.Show();
						MainWindow.PanelLayouts.Add(spreadTapeWindow);
					}
					if (this.windowKind == SyveFen.ViewModel.Support.WindowType.TapeLimit) {
						BigTradeTapeWindow bigTradeTapeWindow = new BigTradeTapeWindow(instrument, null);
						bigTradeTapeWindow.Show();
						MainWindow.AccountItems.Add(bigTradeTapeWindow);
					}
					if (this.windowKind == SyveFen.ViewModel.Support.WindowType.TradingDOM) {
						TradingDomWindow tradingDomWindow = new TradingDomWindow(instrument, null);
						tradingDomWindow.Show();
						MainWindow.ConnectorItems.Add(tradingDomWindow);
					}
					if (this.windowKind == SyveFen.ViewModel.Support.WindowType.TapeVizualizer) {
						BigTradeWindow bigTradesWindow = new BigTradeWindow(instrument);
						bigTradesWindow.Show();
					}
					this.Close();
				}));
			}
		}

		/// <summary>
		/// Ignores senders that are not AutoCompleteBox. Text equal to one particular table string
		/// is not passed on; any other text becomes the search text.
		/// </summary>
		private void SearchBox_TextChanged(object sender, RoutedEventArgs e) {
			AutoCompleteBox autoCompleteBox = sender as AutoCompleteBox;
			if (autoCompleteBox == null)
				return;
			string text;
			if ((text = autoCompleteBox.Text) == StringTable.aba(-1745256590))
				return;
			this.viewModel.SearchText = text;
		}

		/// <summary>
		/// Enter opens the instrument only when one is selected.
		/// </summary>
		private void SearchBox_PreviewKeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Return) {
				if (this.viewModel.SelectedInstrument == null)
					return;
				this.OpenSelected();
			}
		}

		/// <summary>
		/// Persists the favourites, including any reordering, whenever the window closes, which
		/// also covers the close done by OpenInstrument.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e) {
			this.viewModel.SaveFavourites();
		}

		private void GroupList_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			this.OpenSelected();
		}

		private void InstrumentList_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			this.OpenSelected();
		}

		private static bool IsCurrentContract(Instrument2 instrument) {
			return instrument.IsCurrent;
		}
    }
}
