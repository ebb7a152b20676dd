/*
 * Lets the user edit the columns and settings of a DomControl and manage saved layout templates.
 * The window keeps its own observable copy of the provider's column list, which backs the list
 * box. AddCoulumns refills that copy after every add, move, removal or load, while
 * provider.Columns holds the real order. A new column comes from the selected tree item's Tag
 * through a lazily built name-to-index table, copies styling from the first existing BaseColumn,
 * and is appended by AddColumn. Templates are stored as JSON files in a profiles folder under the
 * user's Personal folder, and loading one applies it to the provider and then rebuilds the view.
 */
using OBVENO.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;
using message = System.Windows.Forms.MessageBox;

using SyveFen.TradingModule.Columns;
using SyveFen.TradingModule.Controls;
using SyveFen.Layouts;
using TradingModule = SyveFen.TradingModule;

using ChartWindows;
namespace TimeAndSales.Windows
{
    /// <summary>
    /// Interaction logic for ConfigForm.xaml
    /// </summary>
    public sealed partial class ColumnEditorWindow : Window
    {
        /// <summary>
        /// Mirror of provider.Columns shown in ColumnsListBox. Only AddCoulumns refills it, and
        /// always wholesale, so editing it directly never reorders or changes the provider's
        /// columns.
        /// </summary>
        private readonly ObservableCollection<IColumn> columns = new ObservableCollection<IColumn>();

        /// <summary>
        /// The control being configured. It owns the column list, the settings object and the
        /// CreateTemplate/ApplyTemplate pair that all the save and load handlers rely on.
        /// </summary>
        private readonly DomControl provider;

        /// <summary>Holder of the cached column-name table.</summary>
        private static class ColumnTypes { internal static Dictionary<string, int> ColumnIndex; }

        /// <summary>
        /// Bound from XAML, which works because the constructor makes the window its own
        /// DataContext.
        /// </summary>
        public ObservableCollection<IColumn> Columns
        {
            get
            {
                return this.columns;
            }
        }

        /// <summary>
        /// DataContext is set before InitializeComponent so the bindings created during it resolve
        /// against this window from the start.
        /// </summary>
        public ColumnEditorWindow(DomControl provider)
        {
            this.DataContext = this;
            InitializeComponent();

            // Reads the constructor parameter, because the field is not assigned yet at this
            // point.
            this.SettingsPropertyGrid.SelectedObject = provider.Settings;

            this.Icon = MainWindow.LoadIconFrame();

            // Must come before AddCoulumns, which enumerates this.provider.Columns and would fail
            // on an unassigned field.
            this.provider = provider;
            this.AddCoulumns(null);

            this.RefreshTemplates();
        }



        /// <summary>
        /// Initializes the column against the provider and copies appearance from the first
        /// BaseColumn already present. It then appends the column, rebuilds the mirror with it
        /// selected, and attaches the width handler. RaiseWidthChanged comes last, so the provider
        /// sees the column already in its list.
        /// </summary>
        public void AddColumn(IColumn column)
        {
            column.Init(this.provider);
            column.SettingsChanged();

            // Finds the first BaseColumn in provider order. For example, with [PriceColumn, X, Y]
            // where X and Y are both BaseColumns, X supplies the style. If there is none, the new
            // column keeps its own defaults.
            BaseColumn baseColumn = null;
            foreach (var columns in provider.Columns)
            {
                baseColumn = columns as BaseColumn;
                if (baseColumn != null)
                {
                    break;
                }
            }

            if (baseColumn != null)
            {
                BaseColumn newBaseColumn = column as BaseColumn;
                if (newBaseColumn != null)
                {
                    newBaseColumn.HeaderColor = baseColumn.HeaderColor;
                    newBaseColumn.HeaderFont = baseColumn.HeaderFont;
                    newBaseColumn.HeaderFontColor = baseColumn.HeaderFontColor;
                    newBaseColumn.Font = baseColumn.Font;
                    newBaseColumn.FontColor = baseColumn.FontColor;
                    newBaseColumn.ColumnColor = baseColumn.ColumnColor;
                }
                else
                {
                    // Checked only when the new column is not a BaseColumn. A PriceColumn takes
                    // the body font, font color and column color but no header styling.
                    PriceColumn newPriceColumn = column as PriceColumn;
                    if (newPriceColumn != null)
                    {
                        newPriceColumn.Font = baseColumn.Font;
                        newPriceColumn.FontColor = baseColumn.FontColor;
                        newPriceColumn.ColumnColor = baseColumn.ColumnColor;
                    }
                }
            }

            // New columns always go to the end of the provider list. The up and down buttons are
            // the only way to reposition them afterwards.
            this.provider.Columns.Add(column);

            // Passing the column makes it the selection in both the list box and the property grid
            // after the rebuild.
            this.AddCoulumns(column);

            column.PropertyChanged += this.Column_PropertyChanged;
            this.provider.RaiseWidthChanged(true);
        }

        /// <summary>
        /// Overwrites one fixed-name file in the profiles folder with the current template as JSON,
        /// creating the folder first if needed. No exception handling here, so IO errors propagate
        /// to the caller.
        /// </summary>
        private void btn_Save_Click(object sender, RoutedEventArgs e)
        {
            // The folder path is joined by plain string concatenation, not Path.Combine, so the
            // StringTable pieces must carry their own separators. The same pattern is repeated in
            // every template handler.
            var path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var profilesFolder = path + StringTable.Get(-1745252534) + System.IO.Path.GetFileName(SettingsStorage.RootFolder) + StringTable.Get(-1745255228);
            if (!Directory.Exists(profilesFolder))
            {
                Directory.CreateDirectory(profilesFolder);
            }

            var template = provider.CreateTemplate();
            var serializedObject = OBVENO.Common.JSONHelper.Serialize(template);
            File.WriteAllText(profilesFolder + StringTable.Get(-1745257894), serializedObject);
        }

        /// <summary>
        /// Loads a fixed template name. RefreshTemplates filters that same name out of the layouts
        /// list, so it is reachable only through this button.
        /// </summary>
        private void btn_Default_Click(object sender, RoutedEventArgs e)
        {
            this.LoadSelectedTemplate(StringTable.Get(-1745239894));
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Only one property name triggers a width refresh. All other column property changes are
        /// ignored here.
        /// </summary>
        private void Column_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == StringTable.Get(-1745253904))
            {
                this.provider.RaiseWidthChanged(true);

            }
        }

        /// <summary>
        /// Adds a column for the selected tree item. The method does nothing if the item is not a
        /// TreeViewItem, has no Tag, has a non-string Tag, or has a Tag not found in the table.
        /// </summary>
        private void BtnAddIt_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = this.ColumnTypeTree.SelectedItem as TreeViewItem;
            if (selectedItem == null || selectedItem.Tag == null)
            {
                return;
            }

            IColumn newColomn = default(IColumn);
            var type = selectedItem.Tag as String;
            if (type != null)
            {
                // Built once and kept in a static, so every window instance shares it. Its 12 keys
                // map to switch cases 0–11. Dictionary.Add throws on a duplicate key, so the keys
                // must stay distinct.
                if (ColumnTypes.ColumnIndex == null)
                {
                    var columns = new Dictionary<string, int>(12);
                    columns.Add(StringTable.Get(-1745257881), 0);
                    columns.Add(StringTable.Get(-1745257861), 1);
                    columns.Add(StringTable.Get(-1745257872), 2);
                    columns.Add(StringTable.Get(-1745257979), 3);
                    columns.Add(StringTable.Get(-1745257960), 4);
                    columns.Add(StringTable.Get(-1745257944), 5);
                    columns.Add(StringTable.Get(-1745257929), 6);
                    columns.Add(StringTable.Get(-1745257525), 7);
                    columns.Add(StringTable.Get(-1745231979), 8);
                    columns.Add(StringTable.Get(-1745243811), 9);
                    columns.Add(StringTable.Get(-1745257515), 10);
                    columns.Add(StringTable.Get(-1745257499), 11);

                    ColumnTypes.ColumnIndex = columns;
                }

                int n;
                // TryGetValue makes an unrecognized tag a silent no-op rather than an exception.
                if (ColumnTypes.ColumnIndex.TryGetValue(type, out n))
                {
                    // Each case builds one column type, sets its side or type flag and header,
                    // then hands it to AddColumn for styling and insertion. For example, the entry
                    // mapped to 4 yields an Orders column with Side Bid.
                    switch (n)
                    {
                        case 0:
                            // Only this case assigns newColomn; the other cases use their own
                            // locals, so newColomn stays default elsewhere.
                            newColomn = new PriceColumn { Header = StringTable.Get(-1745242744) };
                            this.AddColumn(newColomn);
                            break;

                        case 1:
                            var limitBid = new TradingModule.Columns.Limits();
                            limitBid.Side = TradingModule.Side.Bid;
                            limitBid.Header = StringTable.Get(-1745224775);
                            this.AddColumn(limitBid);
                            break;

                        case 2:
                            var limitOffer = new TradingModule.Columns.Limits();
                            limitOffer.Side = TradingModule.Side.Offer;
                            limitOffer.Header = StringTable.Get(-1745224797);
                            this.AddColumn(limitOffer);
                            break;

                        case 3:
                            var bothOrders = new TradingModule.Columns.BothOrders();
                            bothOrders.Header = StringTable.Get(-1745242523);
                            this.AddColumn(bothOrders);
                            break;

                        case 4:
                            var ordersBid = new TradingModule.Columns.Orders();
                            ordersBid.Side = TradingModule.Side.Bid;
                            ordersBid.Header = StringTable.Get(-1745245329);
                            this.AddColumn(ordersBid);
                            break;

                        case 5:
                            var ordersOffer = new TradingModule.Columns.Orders();
                            ordersOffer.Side = TradingModule.Side.Offer;
                            ordersOffer.Header = StringTable.Get(-1745269068);
                            this.AddColumn(ordersOffer);
                            break;

                        case 6:
                            var queue = new TradingModule.Columns.Queue();
                            // The queue column is always created with the Both visual type; no
                            // per-side variant is offered here.
                            queue.Side = TradingModule.Columns.Queue.QueueVisualType.Both;
                            queue.Header = StringTable.Get(-1745269962);
                            this.AddColumn(queue);
                            break;

                        case 7:
                            // Histogram and informational columns are created with empty headers,
                            // unlike the other types.
                            var histogram = new HistogramColumn();
                            histogram.Header = string.Empty;
                            this.AddColumn(histogram);
                            break;

                        case 8:
                            var informational = new InformationalColumn();
                            // The informational column is fixed to the Trades information type.
                            informational.Type = InformationalColumn.InformationType.Trades;
                            informational.Header = string.Empty;
                            this.AddColumn(informational);
                            break;

                        case 9:
                            TradingModule.Columns.NotesColumn notesColumn = new TradingModule.Columns.NotesColumn();
                            notesColumn.Header = StringTable.Get(-1745257484);
                            this.AddColumn(notesColumn);
                            break;

                        case 10:
                            // Cases 10 and 11 create the same type and differ only in IsBuy and
                            // the header text.
                            var buySell = new TradingModule.Columns.BuySellColumn();
                            buySell.Header = StringTable.Get(-1745257592);
                            buySell.IsBuy = true;
                            this.AddColumn(buySell);
                            break;

                        case 11:
                            var sellBuy = new TradingModule.Columns.BuySellColumn();
                            sellBuy.Header = StringTable.Get(-1745257574);
                            sellBuy.IsBuy = false;
                            this.AddColumn(sellBuy);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the selected column one step later in provider order. With five columns, index 2
        /// is removed and reinserted at 3. Index 4, the last, fails the bound check and stays put.
        /// </summary>
        private void btn_down_Click(object sender, RoutedEventArgs e)
        {
            var column = ColumnsListBox.SelectedItem as IColumn;
            if (column == null)
            {
                return;
            }

            var index = this.provider.Columns.IndexOf(column);

            if (index < this.provider.Columns.Count - 1)
            {
                this.provider.Columns.RemoveAt(index);
                this.provider.Columns.Insert(index + 1, column);
                // Needed because changing provider.Columns does not update the mirror. The rebuild
                // also reselects the moved column.
                this.AddCoulumns(column);
            }
        }

        /// <summary>
        /// Moves the selected column one step earlier. Index 3 goes to 2, and index 0 is left
        /// unchanged by the index &gt; 0 check.
        /// </summary>
        private void btn_Up_Click(object sender, RoutedEventArgs e)
        {
            var column = ColumnsListBox.SelectedItem as IColumn;
            if (column == null)
            {
                return;
            }

            var index = this.provider.Columns.IndexOf(column);

            if (index > 0)
            {
                this.provider.Columns.RemoveAt(index);
                this.provider.Columns.Insert(index - 1, column);
                this.AddCoulumns(column);
            }
        }

        /// <summary>
        /// Clears the mirror and recopies provider.Columns in order. Clearing also drops the list
        /// box selection, so it is restored here when a column is passed. With null, the column
        /// property grid is emptied instead.
        /// </summary>
        private void AddCoulumns(object selectedCellule)
        {
            this.columns.Clear();
            foreach (var newColomn in this.provider.Columns)
            {
                this.columns.Add(newColomn);
            }

            if (selectedCellule != null)
            {
                this.ColumnsListBox.SelectedItem = selectedCellule;
                this.ColumnPropertyGrid.SelectedObject = selectedCellule;
            }
            else
            {
                this.ColumnPropertyGrid.SelectedObject = null;
            }
        }
        /// <summary>
        /// Removes the selected column from the provider, rebuilds the mirror with nothing
        /// selected, and asks the provider to recompute widths.
        /// </summary>
        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            var column = ColumnsListBox.SelectedItem as IColumn;
            if (column == null)
            {
                return;
            }

            this.provider.Columns.Remove(column);
            this.AddCoulumns(null);
            this.provider.RaiseWidthChanged(true);
        }

        /// <summary>
        /// Saves the current template under the name typed in LayoutNameBox, overwriting any file
        /// of that name. It then refreshes the layouts list. Finally it serializes just the Canvas
        /// part of a freshly created template to a separate fixed path.
        /// </summary>
        private void btnSaveJson_Click(object sender, RoutedEventArgs e)
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var profilesFolder = path + StringTable.Get(-1745252534) + System.IO.Path.GetFileName(SettingsStorage.RootFolder) + StringTable.Get(-1745255228);
            if (!Directory.Exists(profilesFolder))
            {
                Directory.CreateDirectory(profilesFolder);
            }

            var template = provider.CreateTemplate();
            var serializedObject = OBVENO.Common.JSONHelper.Serialize(template);
            File.WriteAllText(profilesFolder + StringTable.Get(-1745252534) + LayoutNameBox.Text + StringTable.Get(-1745257556), serializedObject);

            // The refresh makes the new name appear, but it also resets the list selection to the
            // first entry.
            RefreshTemplates();


            var serializedCanvas = OBVENO.Common.JSONHelper.Serialize(provider.CreateTemplate().Canvas);
            File.WriteAllText(StringTable.Get(-1745257567), serializedCanvas);
        }

        /// <summary>
        /// Refills the layouts list from the profiles folder using a file search pattern, showing
        /// base names without extension. Two reserved names are skipped, one of them the default
        /// template. Any exception, such as the folder not existing before the first save, is
        /// swallowed and leaves the list empty.
        /// </summary>
        private void RefreshTemplates()
        {
            try
            {
                LayoutsListBox.Items.Clear();
                var path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                var profilesFolder = path + StringTable.Get(-1745252534) + System.IO.Path.GetFileName(SettingsStorage.RootFolder);
                profilesFolder = profilesFolder + StringTable.Get(-1745255228);

                var profiles = Directory.GetFiles(profilesFolder, StringTable.Get(-1745257620));

                foreach (var file in profiles)
                {
                    var path1 = Path.GetFileNameWithoutExtension(file);

                    if (path1 != StringTable.Get(-1745239894) && path1 != StringTable.Get(-1745257632))
                    {
                        LayoutsListBox.Items.Add(path1);
                    }
                }

                // Preselects the first layout, so Load works without the user having to click an
                // entry first.
                if (LayoutsListBox.Items.Count > 0)
                    LayoutsListBox.SelectedIndex = 0;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes the selected layout's file and refreshes the list. With nothing selected, the
        /// ToString call throws and the empty catch absorbs it. File.Delete does not throw for a
        /// missing file.
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var text = LayoutsListBox.SelectedItem.ToString();
                var path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                var profilesFolder = path + StringTable.Get(-1745252534) + System.IO.Path.GetFileName(SettingsStorage.RootFolder);
                profilesFolder = profilesFolder + StringTable.Get(-1745257614) + text + StringTable.Get(-1745257556);
                File.Delete(profilesFolder);
                RefreshTemplates();
            }
            catch
            {
            }

        }

        /// <summary>
        /// Loads the selected layout by name. A null selection and any failure inside
        /// LoadSelectedTemplate, such as invalid JSON, are swallowed by the empty catch.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var text = LayoutsListBox.SelectedItem.ToString();
                LoadSelectedTemplate(text);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the file path from Title, and if the file exists, deserializes it as a
        /// DomTemplate and applies it to the provider. The view is rebuilt either way, so a missing
        /// file only refreshes the current state.
        /// </summary>
        private void LoadSelectedTemplate(string Title)
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var profilesFolder = path + StringTable.Get(-1745252534) + System.IO.Path.GetFileName(SettingsStorage.RootFolder);
            profilesFolder = profilesFolder + StringTable.Get(-1745257614) + Title + StringTable.Get(-1745257556);
            if (File.Exists(profilesFolder))
            {
                var folder = File.ReadAllText(profilesFolder);
                var serializedObject = OBVENO.Common.JSONHelper.Deserialize<DomTemplate>(folder);
                this.provider.ApplyTemplate(serializedObject);
            }

            this.AddCoulumns(null);
            // Reassigned so the grid shows whatever provider.Settings refers to after the template
            // has been applied.
            this.SettingsPropertyGrid.SelectedObject = this.provider.Settings;
        }

        /// <summary>
        /// Copies a user-chosen file into the profiles folder under its own base name, overwriting
        /// any existing file of that name. It then refreshes the list, selects the title and loads
        /// it through btnLoad_Click. Cancelling the dialog does nothing, and errors are swallowed.
        /// </summary>
        private void btnImportTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = StringTable.Get(-1745257651);
                var r = openFileDialog.ShowDialog();
                if (r == System.Windows.Forms.DialogResult.OK)
                {
                    var path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    var title = Path.GetFileNameWithoutExtension(openFileDialog.FileName);

                    var profilesFolder = path + StringTable.Get(-1745252534) + System.IO.Path.GetFileName(SettingsStorage.RootFolder);
                    profilesFolder = profilesFolder + StringTable.Get(-1745257614) + Path.GetFileNameWithoutExtension(openFileDialog.FileName) + StringTable.Get(-1745252480);
                    File.Copy(openFileDialog.FileName, profilesFolder, true);

                    this.RefreshTemplates();
                    // Selecting by a plain string works because the list items are added as
                    // strings in RefreshTemplates.
                    LayoutsListBox.SelectedItem = title;
                    this.btnLoad_Click(sender, e);
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes the current template as JSON to a user-chosen path. Cancelling writes nothing,
        /// and IO errors are swallowed.
        /// </summary>
        private void button_ExportTemplateToJson_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = StringTable.Get(-1745257651);
                var r = saveFileDialog.ShowDialog();
                if (r == System.Windows.Forms.DialogResult.OK)
                {
                    var template = provider.CreateTemplate();
                    var serializedObject = OBVENO.Common.JSONHelper.Serialize(template);
                    File.WriteAllText(saveFileDialog.FileName, serializedObject);
                }
            }
            catch { }
        }

        /// <summary>
        /// Copies the chosen layout name into the name box, so the save-as-layout button reuses
        /// that name and overwrites the file. The null check covers the moment the list is cleared
        /// during refresh.
        /// </summary>
        private void LayoutsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.LayoutsListBox.SelectedItem != null)
            {
                this.LayoutNameBox.Text = this.LayoutsListBox.SelectedItem.ToString();
            }
        }


        /// <summary>
        /// Double-clicking a tree item behaves like pressing the add button.
        /// </summary>
        private void item_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            BtnAddIt_Click(sender, new RoutedEventArgs());
        }

        /// <summary>
        /// Double-clicking a column removes it. The null arguments are fine because Remove_Click
        /// never reads them.
        /// </summary>
        private void listCoulmns_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.Remove_Click(null, null);
        }

        /// <summary>
        /// Shows the clicked column in the property grid and attaches the width handler. This also
        /// covers columns that came from an applied template rather than through AddColumn.
        /// </summary>
        private void listCoulmns_MouseUp(object sender, MouseButtonEventArgs e)
        {
            IColumn column = ColumnsListBox.SelectedItem as IColumn;
            if (column != null)
            {
                column.PropertyChanged += this.Column_PropertyChanged;
                this.ColumnPropertyGrid.SelectedObject = column;
            }
        }
    }
}
