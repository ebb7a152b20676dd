using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Controls;

namespace OBVENO.Common.Xaml
{
	/// <summary>Width and place of one GridView column, as a window's settings store it.</summary>
	[DataContract]
	public sealed class ListViewColumnSettings
	{
		[DataMember] public int Index { get; set; }
		[DataMember] public int DisplayIndex { get; set; }
		[DataMember] public double Width { get; set; }
	}

	/// <summary>A GridView column of an ExtendedListView.</summary>
	public class ExtendedListViewColumn : GridViewColumn { }

	/// <summary>A ListView whose GridView columns (width, order) can be saved and restored.</summary>
	public class ExtendedListView : ListView
	{
		private List<GridViewColumn> original;

		private GridView Grid => View as GridView;

		public List<ListViewColumnSettings> Save()
		{
			if (Grid == null) return new List<ListViewColumnSettings>();
			original = original ?? Grid.Columns.ToList();
			return Grid.Columns.Select((c, i) => new ListViewColumnSettings { Index = original.IndexOf(c), DisplayIndex = i, Width = c.Width }).ToList();
		}

		/// <summary>Raised when a column is taken out.</summary>
		public event System.Action ChangedColumns;

		public void RemoveColumn(GridViewColumn column)
		{
			if (Grid == null) return;
			original = original ?? Grid.Columns.ToList();
			if (Grid.Columns.Remove(column)) ChangedColumns?.Invoke();
		}

		public void Load(List<ListViewColumnSettings> columns)
		{
			if (Grid == null) return;
			original = original ?? Grid.Columns.ToList();
			foreach (ListViewColumnSettings s in columns.OrderBy(c => c.DisplayIndex))
			{
				if (s.Index < 0 || s.Index >= original.Count) continue;
				GridViewColumn column = original[s.Index];
				column.Width = s.Width;
				int at = Grid.Columns.IndexOf(column);
				int to = System.Math.Min(s.DisplayIndex, Grid.Columns.Count - 1);
				if (at >= 0 && at != to) Grid.Columns.Move(at, to);
			}
		}
	}
}
