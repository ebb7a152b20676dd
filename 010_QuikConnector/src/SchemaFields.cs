/*
 * Shared Field descriptors, each built once from a resource-string name and a CLR type; the depth
 * handler keys its symbol and quote message entries on the first two.
 */
#region Usings

using OBVENO.QuikConnector.Schemas;

#endregion

internal sealed class SchemaFields
{
	#region Fields

	public static readonly Field SymbolField = new Field(ResourceStrings.km(427164052), typeof(string));
	public static readonly Field QuotesField = new Field(ResourceStrings.km(427164145), typeof(string));
	public static readonly Field SequenceField = new Field(ResourceStrings.km(427164118), typeof(long));

	#endregion Fields
}
