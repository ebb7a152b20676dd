/// <summary>
/// Holds a single text string and reports itself as a text chart item.
/// </summary>
internal sealed class TextHolder : ChartSourceBase
{
	private string text;

	public string GetText()
	{
		return text;
	}

	public void SetText(string e)
	{
		text = e;
	}

	public override ItemKind GetItemKind()
    {
        return ItemKind.Text;
    }
}
