/*
 * Lists brush editor kinds, each tagged with a resource key for its localized display name.
 */
using OBVENO.Common.Localization;

namespace OBVENO.Common.Xaml.BrushEditors
{
	public enum BrushEditorKind
	{
		[LocalizedDisplayName(typeof(Properties.Resources), "None")]
		None,
		[LocalizedDisplayName(typeof(Properties.Resources), "SolidBrush")]
		Solid,
		[LocalizedDisplayName(typeof(Properties.Resources), "LinearBrush")]
		Linear,
		[LocalizedDisplayName(typeof(Properties.Resources), "RadialBrush")]
		Radial,
		/// <summary>
		/// List takes its display name from the SystemBrush key, not a key matching its own name.
		/// </summary>
		[LocalizedDisplayName(typeof(Properties.Resources),"SystemBrush")]
		List
	}
}
