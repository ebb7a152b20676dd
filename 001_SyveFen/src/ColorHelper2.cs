/// <summary>
/// Keeps only the top eight bits of the packed ARGB value and casts them to ColorAlphaMode.
/// </summary>
internal static class ColorHelper2
{
	public static ColorAlphaMode GetAlphaComponent(int argb)
	{
		return (ColorAlphaMode)(argb & -16777216);
	}
}
