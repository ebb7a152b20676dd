/*
 * Two version contexts: the template version, or a since-template version.
 */
namespace OBVENO.SbeConnector.IR
{
	public enum VersionContext
	{
		TemplateVersion,
		SinceTemplateVersion
	}
}
