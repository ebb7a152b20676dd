namespace OBVENO.View
{
	/// <summary>
	/// The toolkit property grid with <see cref="Update"/> to show changes made to the object in code.
	/// </summary>
	public class PropertyGrid : Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid
	{
		/// <summary>
		/// Rebuilds the grid from the selected object's current values.
		/// </summary>
		public void Update()
		{
			var selected = SelectedObject;
			SelectedObject = null;
			SelectedObject = selected;
		}
	}
}
