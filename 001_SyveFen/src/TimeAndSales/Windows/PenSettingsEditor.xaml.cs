/*
 * Acts as a property grid editor for a SyveFen.PenSettings value. When the grid calls
 * ResolveEditor, the control binds its Settings dependency property two-way to the given property
 * item and returns itself as the editor. The constructor loads the markup once, and Connect stores
 * the root element in Root.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace TimeAndSales.Windows
{
	public sealed class PenSettingsEditor : UserControl, ITypeEditor, System.Windows.Markup.IComponentConnector
	{
		public PenSettingsEditor()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The default is null, and bindings are two-way unless set otherwise, so changes to
		/// Settings flow back to the bound source.
		/// </summary>
		public static readonly DependencyProperty SettingsProperty =
			DependencyProperty.Register(ResourceStrings.aba(-1745229843), typeof(SyveFen.PenSettings),
				typeof(PenSettingsEditor),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public SyveFen.PenSettings Settings
		{
			get
			{
				return (SyveFen.PenSettings) GetValue(SettingsProperty);
			}
			set
			{
				SetValue(SettingsProperty, value);
			}
		}

		public FrameworkElement ResolveEditor(PropertyItem propertyItem)
		{
			// Both validation flags make errors from setting the source, and its data errors, show
			// as validation errors on this control.
			var binding = new Binding(ResourceStrings.aba(-1745231534));
			binding.Source = propertyItem;
			binding.ValidatesOnExceptions = true;
			binding.ValidatesOnDataErrors = true;
			binding.Mode = BindingMode.TwoWay;
			// Each call replaces the earlier binding on SettingsProperty, so the control tracks
			// only the latest property item.
			BindingOperations.SetBinding(this, SettingsProperty, binding);

			return this;
		}

		[System.Diagnostics.DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (contentLoaded)
			{
				return;
			}

			contentLoaded = true;
			var resourceLocator = new System.Uri(ResourceStrings.aba(-1745229826), System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocator);
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			var i = connectionId;
			if (i == 1)
			{
				Root = (PenSettingsEditor) target;
			}
			else
			{
				contentLoaded = true;
			}
		}

		internal PenSettingsEditor Root;

		private bool contentLoaded;
	}
}
