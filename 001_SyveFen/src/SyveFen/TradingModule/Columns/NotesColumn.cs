/*
 * A price-ladder column that attaches notes to price rows, paints each row with its note's brush
 * and text, and can play a sound when trades return to a noted price. Notes live in one dictionary
 * keyed by row price; it is read by Draw, changed by mouse handlers and scanned by NewTrades, and
 * each of these takes a lock on it first. MouseMove records the pointer, and Draw and DrawButton
 * hit-test against it, so Draw also decides which row later clicks act on. Double-clicking a row
 * opens the note editor, a right click removes that row's note, and a left click on the header
 * button clears all notes.
 */
namespace SyveFen.TradingModule.Columns
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Linq;
    using System.Media;
    using System.Windows.Forms;
    using OBVENO.Common.Localization;
    using OBVENO.Common.Logging;
    using OBVENO.Indicators;
    using OBVENO.Types;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

    using ChartWindows;

    using Color = System.Windows.Media.Color;

    public class NotesColumn : BaseColumn
    {
        #region Fields

        /// <summary>
        /// Header button bounds, rebuilt on every DrawButton and used by MouseClick to detect a
        /// click on it.
        /// </summary>
        private Rectangle _button;
        /// <summary>
        /// Null until the ButtonColor setter runs, which SettingsChanged triggers.
        /// </summary>
        private Brush _buttonBrush;
        private System.Drawing.Color _buttonColor = System.Drawing.Color.FromArgb(227, 227, 227);
        private System.Drawing.Color _buttonfontColor = System.Drawing.Color.Black;
        private Brush _buttonTextBrush = Brushes.Black;
        private Font _buttonTop = new Font(ResourceStrings.LookupString(-1879494864), 8, FontStyle.Bold, GraphicsUnit.Point, 204);
        /// <summary>
        /// Notes keyed by the exact row price passed to Draw, so a note shows only on the row with
        /// that same price value.
        /// </summary>
        private Dictionary<decimal, RowNote> _dictionary = new Dictionary<decimal, RowNote>();
        /// <summary>
        /// Last pointer event from MouseMove; stays null until the mouse first moves over the
        /// column.
        /// </summary>
        private MouseEventArgs _lastMousePosition;
        private Rectangle _mouseOverRectangle;
        /// <summary>
        /// Price of the row under the pointer at the last Draw; zero until a row is hovered, which
        /// the click handlers treat as no row.
        /// </summary>
        private Decimal _mouseOverPrice;
        private Brush _mouseOverButtonBrush;
        private System.Drawing.Color _selectionColor = System.Drawing.Color.FromArgb(238, 232, 170);

        #endregion

        #region Constructors

        public NotesColumn()
        {
        }

        #endregion

        [Browsable(false)]
        public Dictionary<decimal, RowNote> Dictionary { get { return _dictionary; } set { _dictionary = value; } }

        [PropertyOrder(20)]
        [LocalizedCategory(typeof(global::SyveFen.Properties.Resources), "Button")]
        [LocalizedDisplayName(typeof(global::SyveFen.Properties.Resources), "Color")]
        public Color ButtonColor { get { return _buttonColor.To(); } set { _buttonColor = value.To(); _buttonBrush = new SolidBrush(_buttonColor); OnPropertyChanged(ResourceStrings.LookupString(-1879494943)); } }

        [PropertyOrder(30)]
        [LocalizedCategory(typeof(global::SyveFen.Properties.Resources), "Button")]
        [LocalizedDisplayName(typeof(global::SyveFen.Properties.Resources), "Font")]
        [Editor(typeof(FontEditor), typeof(UITypeEditor))]
        public Font ButtonFont { get { return _buttonTop; } set { _buttonTop = value; OnPropertyChanged(ResourceStrings.LookupString(-1879494945)); } }

        [PropertyOrder(40)]
        [LocalizedCategory(typeof(global::SyveFen.Properties.Resources), "Button")]
        [LocalizedDisplayName(typeof(global::SyveFen.Properties.Resources), "FontColor")]
        public Color ButtonFontColor { get { return _buttonfontColor.To(); } set { _buttonfontColor = value.To(); _buttonTextBrush = new SolidBrush(_buttonfontColor); OnPropertyChanged(ResourceStrings.LookupString(-1879494962)); } }

        [PropertyOrder(130)]
        [LocalizedCategory(typeof(global::SyveFen.Properties.Resources), "Button")]
        [LocalizedDisplayName(typeof(global::SyveFen.Properties.Resources), "MouseOver")]
        public Color SelectionColor { get { return _selectionColor.To(); } set { _selectionColor = value.To(); _mouseOverButtonBrush = new SolidBrush(_selectionColor); OnPropertyChanged(ResourceStrings.LookupString(-1879494984)); } }

        #region Methods

        public override void Draw(Graphics g, Decimal price, int x, int y)
        {
            // One pixel narrower and shorter than the cell so neighbouring cells keep a visible
            // gap.
            var value = new Rectangle(x, y, Width - 1, Dombox.Settings.RowHeight - 1);

            // Remembering the hovered row here is what lets MouseDoubleClick and right-click act
            // on the row the user sees under the pointer.
            if (Dombox.IsMouseInRectangle(value, _lastMousePosition))
            {
                _mouseOverRectangle = value;
                _mouseOverPrice = price;
            }

            // Rows without a note keep the column's own brush and show no text.
            Brush brush = ColumnBrush;
            var text = string.Empty;

            lock (_dictionary)
            {
                if (_dictionary.ContainsKey(price))
                {
                    var rowNote = _dictionary[price];
                    brush = rowNote.RowBrush();
                    text = rowNote.Text;
                }
            }

            g.FillRectangle(brush, value);

            if (text != string.Empty)
            {
                g.DrawString(text, _font, TextBrush, value, ColorHelper.StringCenterFormat);
            }
        }

        /// <summary>
        /// Arms and fires approximation alerts: a note arms once a trade is at least
        /// ApproximationFilter ticks away, and an armed note plays its sound and disarms on the
        /// first trade exactly at its price.
        /// </summary>
        public override void NewTrades(List<Tick> ticks)
        {
            lock (_dictionary)
            {
                foreach (var tick in ticks)
                {
                    foreach (var note in _dictionary)
                    {
                        Decimal price = note.Key;

                        RowNote rowNote = note.Value;

                        // Notes with alerts turned off are neither armed nor fired.
                        if (rowNote.UseApproximationAlert == false)
                        {
                            continue;
                        }

                        // The trade price is multiplied by TickSize to compare it with the note's
                        // price, then the gap is divided back into ticks; with TickSize 0.25, a
                        // trade of 4000 gives 1000.00, and a note at 1000.50 is 2 ticks away.
                        var realRange = Math.Abs((decimal)tick.Print.Price * Dombox.TickSize - price) / Dombox.TickSize;

                        // With the example above and a filter of 2, the note arms; a later trade
                        // of 4002 gives a gap of 0 and plays the alert once.
                        if (rowNote.WaitPrice)
                        {
                            if (realRange == 0)
                            {
                                // Disarmed before playing, so a failing sound still does not
                                // repeat on every following trade at that price.
                                rowNote.WaitPrice = false;
                                try
                                {
                                    var player = new SoundPlayer { SoundLocation = ResourceStrings.LookupString(-1879447227) + rowNote.AlertFile.Replace(ResourceStrings.LookupString(-1879447241), string.Empty) + ResourceStrings.LookupString(-1879447241) };
                                    player.Play();
                                }
                                catch (Exception exception)
                                {
                                    // A missing or unplayable alert file is only logged, so the
                                    // trade loop goes on to the remaining notes and ticks.
                                    this.LogError(exception.Message);
                                }
                            }
                        }
                        else if (realRange >= (decimal)rowNote.ApproximationFilter)
                        {
                            rowNote.WaitPrice = true;
                        }
                    }
                }
            }
        }

        public override void DrawButton(Graphics g, int x, int y, int height)
        {
            _button = new Rectangle(x, y, Width - 1, height);
            Brush temp = _buttonBrush;

            // Uses the same stored pointer as Draw, so the hover colour changes only after a mouse
            // move and a repaint.
            if (Dombox.IsMouseInRectangle(_button, _lastMousePosition))
            {
                temp = _mouseOverButtonBrush;
            }

            g.FillRectangle(temp, _button);

            g.DrawString(ResourceStrings.LookupString(-1879464716), ButtonFont, _buttonTextBrush, _button, ColorHelper.StringCenterFormat);
        }

        public override void MouseDoubleClick(MouseEventArgs e)
        {
            // Requires the click to fall in the last hovered row and a hovered price to exist.
            if (Dombox.IsMouseInRectangle(_mouseOverRectangle, e) && _mouseOverPrice != 0)
            {
                lock (_dictionary)
                {
                    if (_dictionary.ContainsKey(_mouseOverPrice))
                    {
                        // The editor is modal and opens while the lock is held, so NewTrades and
                        // Draw wait on the dictionary until it closes.
                        var editDialog = new NoteEditorWindow(_dictionary[_mouseOverPrice], this) { Owner = Dombox.GetHostWindow() };
                        editDialog.ShowDialog();
                    }
                    else
                    {
                        var row = new RowNote();
                        // The empty note is stored before the editor opens, so it stays on the row
                        // even if the dialog is closed without changes.
                        _dictionary.Add(_mouseOverPrice, row);
                        var editNew = new NoteEditorWindow(row, this) { Owner = Dombox.GetHostWindow() };
                        editNew.ShowDialog();
                    }
                }
            }
        }

        public override void MouseClick(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (Dombox.IsMouseInRectangle(_button, e))
                {
                    lock (_dictionary)
                    {
                        // A left click on the header button removes every note at once.
                        _dictionary.Clear();
                    }
                }
            }

            if (e.Button == MouseButtons.Right)
            {
                if (Dombox.IsMouseInRectangle(_mouseOverRectangle, e) && _mouseOverPrice != 0)
                {
                    lock (_dictionary)
                    {
                        if (_dictionary.ContainsKey(_mouseOverPrice))
                        {
                            // A right click on a noted row removes only that row's note.
                            _dictionary.Remove(_mouseOverPrice);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lets the editor remove the note it was given without knowing its price.
        /// </summary>
        public void DeleteRow(RowNote note)
        {
            lock (_dictionary)
            {
                // Matches by reference, not by contents; if no entry matches, FirstOrDefault
                // yields zero and nothing is removed.
                var price = _dictionary.Where(rowNote => ((object)rowNote.Value == (object)note)).Select(rowNote => rowNote.Key).FirstOrDefault();

                if (price != 0)
                {
                    _dictionary.Remove(price);
                }
            }
        }

        public override void MouseMove(MouseEventArgs e)
        {
            _lastMousePosition = e;
        }

        public override void SettingsChanged()
        {
            // Assigning each property to itself reruns its setter; for ButtonColor and
            // SelectionColor this builds the button and hover brushes that DrawButton needs.
            HeaderColor = HeaderColor;
            HeaderFontColor = HeaderFontColor;
            ButtonColor = ButtonColor;
            FontColor = FontColor;
            ColumnColor = ColumnColor;
            SelectionColor = SelectionColor;

            base.SettingsChanged();
        }

        public override string ToString()
        {
            // The localized notes name, used as the column's display text.
            return SyveFen.Properties.Resources.notes;
        }

        #endregion
    }
}
