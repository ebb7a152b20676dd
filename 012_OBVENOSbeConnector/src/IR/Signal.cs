namespace OBVENO.SbeConnector.IR
{
	using OBVENO.SbeConnector.Base;
	using OBVENO.SbeConnector.IR.Generated;
	using System;
	using System.Text;

	/// <summary>
	/// Values follow declaration order from 0, so inserting a member renumbers every later one.
	/// ValidValue appears between BeginEnum and EndEnum, and Choice between BeginSet and EndSet.
	/// </summary>
	public enum Signal
	{
		/// <summary>
		/// Beginning of a Message
		/// </summary>
		BeginMessage,

		/// <summary>
		/// End of a Message
		/// </summary>
		EndMessage,

		/// <summary>
		/// Beginning of a Composite
		/// </summary>
		BeginComposite,

		/// <summary>
		/// End of a Composite
		/// </summary>
		EndComposite,

		/// <summary>
		/// Beginning of a Field
		/// </summary>
		BeginField,

		/// <summary>
		/// End of a Field
		/// </summary>
		EndField,

		/// <summary>
		/// Beginning of a Group
		/// </summary>
		BeginGroup,

		/// <summary>
		/// End of a Group
		/// </summary>
		EndGroup,

		/// <summary>
		/// Beginning of an Enum
		/// </summary>
		BeginEnum,

		/// <summary>
		/// Beginning of a Valid Value
		/// </summary>
		ValidValue,

		/// <summary>
		/// End of an Enum
		/// </summary>
		EndEnum,

		/// <summary>
		/// Beginning of a BitSet
		/// </summary>
		BeginSet,

		/// <summary>
		/// Choice within a BitSet
		/// </summary>
		Choice,

		/// <summary>
		/// End of a BitSet
		/// </summary>
		EndSet,

		/// <summary>
		/// Beginning of Variable Length Data
		/// </summary>
		BeginVarData,

		/// <summary>
		/// End of Variable Length Data
		/// </summary>
		EndVarData,

		/// <summary>
		/// An encoded primitive value
		/// </summary>
		Encoding
	}
}
