/*
 * Shows a row note in a property grid for editing. Deleting it, by button or the Delete key, asks
 * the owning notes column to remove the row and then closes the window.
 */
using SyveFen.TradingModule.Columns;
using OBVENO.View;
using System.Windows;
using System.Windows.Input;

namespace ChartWindows
{
	public sealed partial class NoteEditorWindow : StyledWindow
	{
		private NotesColumn notesColumn;

		private RowNote rowNote;

		public NoteEditorWindow(RowNote e, NotesColumn g)
		{
			this.InitializeComponent();
			this.propertyGrid.SelectedObject = e;
			this.notesColumn = g;
			this.rowNote = e;
		}

		private void OnDeleteClick(object sender, RoutedEventArgs e)
		{
			this.notesColumn.DeleteRow(this.rowNote);
			base.Close();
		}

		private void OnCloseClick(object sender, RoutedEventArgs e)
		{
			base.Close();
		}

		private void OnWindowKeyDown(object sender, KeyEventArgs e)
		{
			bool flag = e.Key == Key.Escape || e.Key == Key.Return;
			if (flag)
			{
				base.Close();
			}
			// Checked separately from Escape/Return, so the Delete key both removes the note and
			// closes the window.
			bool flag2 = e.Key == Key.Delete;
			if (flag2)
			{
				this.OnDeleteClick(sender, e);
			}
		}
	}
}
