namespace OBVENO.SbeConnector.IR.Generated
{
	using OBVENO.SbeConnector.Base;
	using OBVENO.SbeConnector.IR;

	/// <summary>
	/// Values are implicit, so reordering changes them: Epoch 0, TimeUnit 1, SemanticType 2.
	/// </summary>
	public enum MetaAttribute
	{

		/// <summary>
		/// A representation of the attribute describing the epoch of time.
		/// </summary>
		Epoch,

		/// <summary>
		/// A representation of the attribute the describes the unit of time.
		/// </summary>
		TimeUnit,

		/// <summary>
		/// A representation of the attribute the describes the semantic type.
		/// </summary>
		SemanticType

	}
}
