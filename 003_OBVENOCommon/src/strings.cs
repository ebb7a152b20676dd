namespace OBVENO.Common
{
	/// <summary>
	/// Message texts of ServiceManager.
	/// </summary>
	internal static class strings
	{
		internal static string Service__0__is_already_registered_ => "Service {0} is already registered.";

		internal static string Service__0__is_not_registered_ => "Service {0} is not registered.";
	}
}
