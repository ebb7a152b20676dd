using OBVENO.PlazaConnector.Schemas;

/// <summary>
/// The base always gets SchemeType.AggrEnd. The given type is kept separately for ToString.
/// </summary>
internal sealed class SchemeMessage3 : Message
{
	private readonly SchemeType _type;

	public SchemeMessage3(SchemeType type) : base(SchemeType.AggrEnd)
	{
		_type = type;
	}

	public SchemeType GetSchemeType()
	{
		return _type;
	}

	public override string ToString()
	{
		return string.Format("MESSAGE {0}", GetSchemeType());
	}
}
