namespace OBVENO.View
{
	/// <summary>
	/// Marks a window's own settings, stored as JSON inside <see cref="StyledWindowSettings"/>.
	/// </summary>
	public interface IStyledWindowSettings
	{
	}
}
