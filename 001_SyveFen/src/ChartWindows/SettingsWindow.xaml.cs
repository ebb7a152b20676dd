/*
 * Edits the columns and settings of a DomControl and manages JSON template files kept under the
 * "Templates" data folder. Add, remove and move actions change the control's own Columns list
 * directly. LoadColumns then rebuilds the bound copy and selects the affected column in the column
 * property grid. Changes that can alter layout call RaiseWidthChanged(true) on the control.
 * Templates are saved by serializing CreateTemplate() to a .djs file and loaded by deserializing a
 * DomTemplate and passing it to ApplyTemplate. LoadTemplates refreshes the list of named templates
 * after each save, delete or import.
 */
namespace ChartWindows
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.IO;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using OBVENO.Common;
  using OBVENO.View.WPFMessageBox;
  using Xceed.Wpf.Toolkit.PropertyGrid;
  using SyveFen.Properties;
  using SyveFen.TradingModule;
  using SyveFen.TradingModule.Columns;
  using SyveFen.TradingModule.Controls;

  public sealed partial class SettingsWindow : OBVENO.View.StyledWindow
  {
    /// <summary>
    /// The control being edited; every column and template action reads or changes it.
    /// </summary>
    private readonly DomControl EventModule;

    /// <summary>
    /// A copy of the control's Columns used as the list box source. It is rebuilt whole by
    /// LoadColumns rather than kept in step item by item, so any change to the control's list must
    /// be followed by LoadColumns.
    /// </summary>
    private readonly ObservableCollection<IColumn> MColumns = new ObservableCollection<IColumn>();

    public SettingsWindow(DomControl domControl)
    {
      // The window is its own data context, so XAML bindings such as the one to Columns resolve
      // against this instance.
      DataContext = this;
      InitializeComponent();
      // Template-level settings are edited in place on the control's Settings object.
      TemplatePropertyGrid.SelectedObject = domControl.Settings;
      EventModule = domControl;

      // Passing null fills the list with no selection and clears the column property grid.
      LoadColumns(null);
      LoadTemplates();
    }

    public ObservableCollection<IColumn> Columns { get { return MColumns; } }

    /// <summary>
    /// Initializes the new column against the control and copies visual style from the first
    /// BaseColumn already present. It then appends the column, selects it and asks the control to
    /// recalculate widths.
    /// </summary>
    public void AddColumn(IColumn column)
    {
      column.Init(EventModule);

      column.SettingsChanged();
      BaseColumn firstColumn = null;

      // The search stops at the first BaseColumn in the control's list. If there is none,
      // firstColumn stays null and the new column keeps its own defaults.
      foreach (var column1 in EventModule.Columns)
      {
        if ((firstColumn = column1 as BaseColumn) != null)
        {
          break;
        }
      }

      if (firstColumn != null)
      {
        var baseColumn = column as BaseColumn;

        if (baseColumn != null)
        {
          baseColumn.HeaderColor = firstColumn.HeaderColor;
          baseColumn.HeaderFont = firstColumn.HeaderFont;
          baseColumn.HeaderFontColor = firstColumn.HeaderFontColor;

          baseColumn.Font = firstColumn.Font;
          baseColumn.FontColor = firstColumn.FontColor;
          baseColumn.ColumnColor = firstColumn.ColumnColor;
        }
        else
        {
          // Reached only when the new column is not a BaseColumn. A PriceColumn then takes the
          // body font and colors but not the header style.
          var column1 = column as PriceColumn;

          if (column1 != null)
          {
            column1.Font = firstColumn.Font;
            column1.FontColor = firstColumn.FontColor;
            column1.ColumnColor = firstColumn.ColumnColor;
          }
        }
      }

      EventModule.Columns.Add(column);
      // Refreshing after the Add makes the new column appear in the list and in the property grid.
      LoadColumns(column);
      // Lets a later change of this column's Type property trigger a width recalculation through
      // OnChanged.
      column.PropertyChanged += OnChanged;

      EventModule.RaiseWidthChanged(true);
    }

    private void OnWindowKeyDown(object sender, KeyEventArgs e)
    {
      // There is no separate apply step, because edits were made directly on the control, so both
      // keys simply close the window.
      if (e.Key == Key.Return || e.Key == Key.Escape)
      {
        Close();
      }
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void OnSaveClick(object sender, RoutedEventArgs e)
    {
      // Overwrites DefaultTemplate.djs with the current state without asking. LoadTemplates hides
      // this name from the template list.
      string tempPath = SettingsStorage.GetDataPath("Templates");
      string serialized = JSONHelper.Serialize(EventModule.CreateTemplate());
      File.WriteAllText(Path.Combine(tempPath, "DefaultTemplate.djs"), serialized);
    }

    private void OnBackUpClick(object sender, RoutedEventArgs e)
    {
      // Restores from DM_DefTemplate.djs. If that file is absent, LoadTemplate only refreshes the
      // views.
      LoadTemplate("DM_DefTemplate");
    }

    private void OnChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Only a change to "Type" affects width here; other property changes are ignored.
      if (e.PropertyName == "Type")
      {
        EventModule.RaiseWidthChanged(true);
      }
    }

    private void OnAddClick(object sender, RoutedEventArgs e)
    {
      var item = ColumnTypeTree.SelectedItem as TreeViewItem;

      // Selected items without a tag do nothing. A tag that matches no case below also falls
      // through the switch and adds nothing.
      if (item == null || item.Tag == null)
      {
        return;
      }

      string tag = item.Tag as string;

      switch (tag)
      {
        case "price":
          AddColumn(new PriceColumn {Header = "Price"});
          break;

        case "limits_bid":
          AddColumn(new Limits {Side = Side.Bid, Header = "Bid limits"});
          break;

        case "limits_offer":
          AddColumn(new Limits {Side = Side.Offer, Header = "Offer limits"});
          break;

        case "orders_both":
          AddColumn(new BothOrders {Header = "Orders"});
          break;

        case "orders_bid":
          AddColumn(new Orders {Side = Side.Bid, Header = "Orders bid"});
          break;

        case "orders_offer":
          AddColumn(new Orders {Side = Side.Offer, Header = "Orders offer"});
          break;

        case "queue_bid":
          AddColumn(new Queue {Side = Queue.QueueVisualType.Both, Header = "Queue limit"});
          break;

        case "histogram":
          AddColumn(new HistogramColumn {Header = string.Empty});
          break;

        case "informational_trades":
          AddColumn(new InformationalColumn {Type = InformationalColumn.InformationType.Trades, Header = string.Empty});
          break;

        case "comments":
          AddColumn(new NotesColumn {Header = "Notes"});
          break;

        case "cum_ask":
          AddColumn(new BuySellColumn {Header = "Cum Ask", IsBuy = true});
          break;

        case "cum_bid":
          AddColumn(new BuySellColumn {Header = "Cum Bid", IsBuy = false});
          break;

        case "информер_д":
          // This kind gets a fixed width of 90 and the Changes_Latest_Count visual mode.
          var column = new DomChanges {Header = string.Empty, Width = 90, VisualMode = DomChanges.VisualType.Changes_Latest_Count};
          AddColumn(column);
          break;
      }
    }

    private void LoadColumns(IColumn column)
    {
      // Clearing and refilling replaces the whole bound list, so its order always matches the
      // control's Columns.
      Columns.Clear();

      foreach (IColumn column1 in EventModule.Columns)
      {
        Columns.Add(column1);
      }

      if (column != null)
      {
        ColumnsListBox.SelectedItem = column;
        ColumnPropertyGrid.SelectedObject = column;
      }
      else
      {
        ColumnPropertyGrid.SelectedObject = null;
      }
    }

    private void OnMoveDownClick(object sender, RoutedEventArgs e)
    {
      var column = ColumnsListBox.SelectedItem as IColumn;

      if (column == null)
      {
        return;
      }

      int currentIndex = EventModule.Columns.IndexOf(column);

      // With three columns and the last one selected, currentIndex is 2, which is not less than 2,
      // so nothing moves.
      if (currentIndex < (EventModule.Columns.Count - 1))
      {
        // Remove, then insert one place later: for [A,B,C] with A selected, removing gives [B,C]
        // and inserting at 1 gives [B,A,C].
        EventModule.Columns.RemoveAt(currentIndex);
        EventModule.Columns.Insert(currentIndex + 1, column);
        LoadColumns(column);
      }
    }

    private void OnMoveUpClick(object sender, RoutedEventArgs e)
    {
      var column = ColumnsListBox.SelectedItem as IColumn;

      if (column == null)
      {
        return;
      }

      int currentIndex = EventModule.Columns.IndexOf(column);

      // The first column, at index 0, cannot move up.
      if (currentIndex > 0)
      {
        EventModule.Columns.RemoveAt(currentIndex);
        EventModule.Columns.Insert(currentIndex - 1, column);
        LoadColumns(column);
      }
    }

    private void OnRemoveClick(object sender, RoutedEventArgs e)
    {
      var column = ColumnsListBox.SelectedItem as IColumn;

      if (column == null)
      {
        return;
      }

      EventModule.Columns.Remove(column);
      // Passing null leaves nothing selected and clears the column property grid, since the
      // removed column is gone.
      LoadColumns(null);
      EventModule.RaiseWidthChanged(true);
    }

    private void OnSaveStyleClick(object senderObj, RoutedEventArgs eObj)
    {
      string tempPath = SettingsStorage.GetDataPath("Templates");
      // The text box content becomes the file name, so after Yes an existing template with that
      // name is overwritten.
      string serialized = JSONHelper.Serialize(EventModule.CreateTemplate());

      var dialog = WPFMessageBox.Show(this, string.Format(SyveFen.Properties.Resources.mld(), TemplateNameTextBox.Text),
        string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question);

      if (dialog != MessageBoxResult.Yes)
      {
        return;
      }

      File.WriteAllText(Path.Combine(tempPath, TemplateNameTextBox.Text + ".djs"), serialized);

      // Reloading the list puts the new name in it and selects the first entry.
      LoadTemplates();
    }

    private void LoadTemplates()
    {
      try
      {
        // Any exception, for example from Directory.GetFiles, is caught, and the list keeps
        // whatever was added before it.
        TemplatesListBox.Items.Clear();

        string path = SettingsStorage.GetDataPath("Templates");
        var files = Directory.GetFiles(path, "*.djs");

        foreach (string file in files)
        {
          string name = Path.GetFileNameWithoutExtension(file);

          // The two reserved templates are used by the save and restore buttons and are not
          // offered in the list.
          if (!((name == "DefaultTemplate") || (name == "DM_DefTemplate")))
          {
            TemplatesListBox.Items.Add(name);
          }
        }

        if (TemplatesListBox.Items.Count != 0)
        {
          // Selecting the first entry raises OnTemplatesSelectionChanged, which copies its name
          // into the name box.
          TemplatesListBox.SelectedIndex = 0;
        }
      }
      catch
      {
      }
    }

    private void OnDeleteClick(object sender, RoutedEventArgs e)
    {
      try
      {
        string tempPath = SettingsStorage.GetDataPath("Templates");
        // With no selection, SelectedItem is null and ToString throws. The catch then ends the
        // handler with nothing deleted.
        string filename = TemplatesListBox.SelectedItem.ToString();
        var dialog = WPFMessageBox.Show(this, string.Format(SyveFen.Properties.Resources.mkv(), filename),
          string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question);

        if (dialog != MessageBoxResult.Yes)
        {
          return;
        }

        File.Delete(Path.Combine(tempPath, filename + ".djs"));

        LoadTemplates();
      }
      catch
      {
      }
    }

    private void OnLoadClick(object sender, RoutedEventArgs e)
    {
      try
      {
        string filename = TemplatesListBox.SelectedItem.ToString();

        // The user must confirm with Yes before the template replaces the control's current
        // columns and settings.
        var dialog = WPFMessageBox.Show(this, string.Format(SyveFen.Properties.Resources.mkx(), filename),
          string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question);

        if (dialog != MessageBoxResult.Yes)
        {
          return;
        }
        LoadTemplate(filename);
      }
      catch
      {
      }
    }

    private void OnLoadTemplateClick(object sender, RoutedEventArgs e)
    {
      try
      {
        // Imports a file by copying it into the templates folder under its own name, replacing a
        // template with the same name. It then selects the file and runs OnLoadClick, so the user
        // still confirms before it is applied.
        var fileDialog = new System.Windows.Forms.OpenFileDialog();
        fileDialog.Filter = "OBVENO Templates (*.djs)|*.djs|All Files (*.*)|*.*";
        fileDialog.DefaultExt = ".djs";

        System.Windows.Forms.DialogResult result = fileDialog.ShowDialog();

        if (result != System.Windows.Forms.DialogResult.OK)
        {
          return;
        }

        string tempPath = SettingsStorage.GetDataPath("Templates");
        string shortName = Path.GetFileNameWithoutExtension(fileDialog.FileName);

        string destPath = Path.Combine(tempPath, shortName + ".djs");

        File.Copy(fileDialog.FileName, destPath, true);

        LoadTemplates();

        TemplatesListBox.SelectedItem = shortName;

        OnLoadClick(sender, e);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Writes the current state to any chosen path. The file is not added to the template list
    /// unless it was saved into the templates folder.
    /// </summary>
    private void OnExportTemplateClick(object sender, RoutedEventArgs e)
    {
      try
      {
        var fileDialog = new System.Windows.Forms.SaveFileDialog();
        fileDialog.Filter = "OBVENO Templates (*.djs)|*.djs|All Files (*.*)|*.*";
        fileDialog.DefaultExt = ".djs";

        System.Windows.Forms.DialogResult result = fileDialog.ShowDialog();

        if (result != System.Windows.Forms.DialogResult.OK)
        {
          return;
        }

        string serialized = JSONHelper.Serialize(EventModule.CreateTemplate());
        File.WriteAllText(fileDialog.FileName, serialized);
      }
      catch
      {
      }
    }

    private void OnTemplatesSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (TemplatesListBox.SelectedItem == null)
      {
        return;
      }

      // Keeps the name box in step with the selection, so Save Style by default overwrites the
      // selected template.
      TemplateNameTextBox.Text = TemplatesListBox.SelectedItem.ToString();
    }

    /// <summary>
    /// Takes a template name without extension and applies the matching .djs file from the
    /// templates folder.
    /// </summary>
    private void LoadTemplate(string name)
    {
      var tempPath = SettingsStorage.GetDataPath("Templates");
      string path = Path.Combine(tempPath, name + ".djs");

      if (File.Exists(path))
      {
        string serialized = File.ReadAllText(path);
        DomTemplate template = JSONHelper.Deserialize<DomTemplate>(serialized);
        EventModule.ApplyTemplate(template);
      }

      // Views are refreshed even when the file is absent. The grid is reassigned so it shows
      // whatever object Settings returns after the template is applied.
      LoadColumns(null);
      TemplatePropertyGrid.SelectedObject = EventModule.Settings;
    }

    private void OnColumnTypeDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // Double-clicking a column type adds it, just like the Add button.
      OnAddClick(sender, new RoutedEventArgs());
    }

    private void OnColumnsDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // Double-clicking a column in the list removes it. OnRemoveClick does not read its
      // arguments, so nulls are passed.
      OnRemoveClick(null, null);
    }

    private void ListBoxColumns_MouseUp(object sender, MouseButtonEventArgs e)
    {
      var item = ColumnsListBox.SelectedItem as IColumn;

      // Clicking a column shows it in the property grid and subscribes OnChanged, so a Type change
      // then updates widths.
      if (item != null)
      {
        item.PropertyChanged += OnChanged;
        ColumnPropertyGrid.SelectedObject = item;
      }
    }
  }
}
