namespace SyveFen.DrawingObjects;

public partial class DrawingObject
{
	/// <summary>Identity of an object on the WinForms chart; one with the same non-zero Id replaces it.</summary>
	public int Id;
}
