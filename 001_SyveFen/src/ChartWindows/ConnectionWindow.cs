/*
 * Edits one set of connection parameters in a dialog and hands the result to the owning
 * connections window. The constructor loads the markup. For an existing connection it then copies
 * host, port, login, password and both logging values into the controls; for a new connection the
 * controls keep their markup values. On Save the control values are written either into a fresh
 * parameters object or back into the one passed in, and the owner's SaveConnection receives it
 * with the new-connection flag before the dialog closes. Owner must be a ConnectionsWindow by the
 * time Save is clicked.
 */
namespace ChartWindows
{
	using SyveFen.ConnectionWindows;
	using System;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Markup;

	public sealed class ConnectionWindow : OBVENO.View.StyledWindow, IComponentConnector
	{
		/// <summary>
		/// The object being edited. For an existing connection Save writes into it in place, so the
		/// caller sees the changes through its own reference.
		/// </summary>
		private readonly SmartComConnectionParams connectionParams;

		/// <summary>
		/// Chooses between building a new parameters object and updating the passed one; the
		/// constructor always overwrites this initial value.
		/// </summary>
		private readonly bool isNewConnection = true;

		internal Button CloseButton;

		internal Button SaveButton;

		internal Grid RootGrid;

		internal TextBlock DescriptionText;

		internal System.Windows.Controls.Label HostLabel;

		internal System.Windows.Controls.Label PortLabel;

		internal System.Windows.Controls.Label LoginLabel;

		internal TextBox HostTextBox;

		internal Xceed.Wpf.Toolkit.IntegerUpDown PortUpDown;

		internal Xceed.Wpf.Toolkit.IntegerUpDown LoggingLevelUpDown;

		internal TextBox LoginTextBox;

		internal PasswordBox PasswordInput;

		internal System.Windows.Controls.Label LogLevelLabel;

		internal ComboBox LogLevelComboBox;

		private bool contentLoaded;

		public ConnectionWindow(SmartComConnectionParams connectionParams, bool isNewConnection)
		{
			// Must run first: the control fields stay null until the markup has connected them.
			this.InitializeComponent();
			this.isNewConnection = isNewConnection;
			this.connectionParams = connectionParams;
			// New connections return here, so every control keeps its markup default.
			if(isNewConnection)
			{
				return;
			}
			this.HostTextBox.Text = connectionParams.Host;
			this.PortUpDown.Value = new int?(connectionParams.Port);
			this.LoginTextBox.Text = connectionParams.Login;
			this.PasswordInput.Password = connectionParams.Password;
			this.LoggingLevelUpDown.Value = new int?(connectionParams.LoggingLevel);
			// The enum value is used directly as the item index, so item order must match the
			// enum's numeric order; for example, value 2 selects the third item.
			this.LogLevelComboBox.SelectedIndex = (int)connectionParams.LogLevel;
		}

		private void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			// The cast throws for an owner of another type, and a missing owner fails at
			// SaveConnection, before the dialog closes.
			ConnectionsWindow owner = (ConnectionsWindow)base.Owner;
			int? value;
			if(this.isNewConnection)
			{
				SmartComConnectionParams newParams = new SmartComConnectionParams();
				newParams.Host = this.HostTextBox.Text;
				value = this.PortUpDown.Value;
				// An empty up-down yields null, which is stored as 0; clearing the port box saves
				// port 0.
				newParams.Port = (value.HasValue ? value.GetValueOrDefault() : 0);
				newParams.Login = this.LoginTextBox.Text;
				newParams.Password = this.PasswordInput.Password;
				value = this.LoggingLevelUpDown.Value;
				newParams.LoggingLevel = (value.HasValue ? value.GetValueOrDefault() : 0);
				// The position maps back to the enum; with no selection the index is -1, and that
				// value is cast as it is.
				newParams.LogLevel = (OBVENO.Common.Logging.LoggingLevel)this.LogLevelComboBox.SelectedIndex;
				owner.SaveConnection(newParams, this.isNewConnection);
			}
			else
			{
				this.connectionParams.Host = this.HostTextBox.Text;
				value = this.PortUpDown.Value;
				this.connectionParams.Port = (value.HasValue ? value.GetValueOrDefault() : 0);
				this.connectionParams.Login = this.LoginTextBox.Text;
				this.connectionParams.Password = this.PasswordInput.Password;
				value = this.LoggingLevelUpDown.Value;
				this.connectionParams.LoggingLevel = (value.HasValue ? value.GetValueOrDefault() : 0);
				this.connectionParams.LogLevel = (OBVENO.Common.Logging.LoggingLevel)this.LogLevelComboBox.SelectedIndex;
				owner.SaveConnection(this.connectionParams, this.isNewConnection);
			}
			// Runs only after the owner has handled the save; if SaveConnection throws, the dialog
			// stays open.
			base.Close();
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			// Edits are discarded because control values are copied into parameters only on Save.
			base.Close();
		}

		/// <summary>
		/// Loads the window's markup once; contentLoaded turns later calls into no-ops.
		/// </summary>
		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if(this.contentLoaded)
			{
				return;
			}
			this.contentLoaded = true;
			Uri resourceLocator = new Uri(ResourceStrings.LookupString(-1879455135), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}

		/// <summary>
		/// Runs while the markup loads, once per named element id. Each id stores its control in
		/// the matching field, and ids 1 and 2 also attach the Close and Save click handlers.
		/// </summary>
		[DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch(connectionId)
			{
			case 1:
				this.CloseButton = (Button)target;
				this.CloseButton.Click += new RoutedEventHandler(this.CloseButton_Click);
				return;
			case 2:
				this.SaveButton = (Button)target;
				this.SaveButton.Click += new RoutedEventHandler(this.SaveButton_Click);
				return;
			case 3:
				this.RootGrid = (Grid)target;
				return;
			case 4:
				this.DescriptionText = (TextBlock)target;
				return;
			case 5:
				this.HostLabel = (System.Windows.Controls.Label)target;
				return;
			case 6:
				this.PortLabel = (System.Windows.Controls.Label)target;
				return;
			case 7:
				this.LoginLabel = (System.Windows.Controls.Label)target;
				return;
			case 8:
				this.HostTextBox = (TextBox)target;
				return;
			case 9:
				this.PortUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
				return;
			case 10:
				this.LoggingLevelUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
				return;
			case 11:
				this.LoginTextBox = (TextBox)target;
				return;
			case 12:
				this.PasswordInput = (PasswordBox)target;
				return;
			case 13:
				this.LogLevelLabel = (System.Windows.Controls.Label)target;
				return;
			case 14:
				this.LogLevelComboBox = (ComboBox)target;
				return;
			}
			this.contentLoaded = true;
		}
	}
}
