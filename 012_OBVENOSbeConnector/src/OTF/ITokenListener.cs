/*
 * Callbacks a decoder calls while walking a message's tokens. They mark where messages, composites
 * and groups begin and end, and pass values read from a DirectBuffer at a given index. The enum,
 * bit-set and composite callbacks receive the token list with a from/to index range for their
 * members. The group callbacks carry the group's index and its count.
 */
namespace OBVENO.SbeConnector.OTF
{
	using OBVENO.SbeConnector.Base;
	using OBVENO.SbeConnector.IR;
	using System.Collections.Generic;

	public interface ITokenListener
	{
		void OnBeginMessage(Token token);
		void OnEndMessage(Token token);
		void OnEncoding(Token fieldToken, DirectBuffer buffer, int bufferIndex, Token typeToken, int actingVersion);
		void OnEnum(Token fieldToken, DirectBuffer buffer, int bufferIndex, IList<Token> tokens, int fromIndex, int toIndex, int actingVersion);
		void OnBitSet(Token fieldToken, DirectBuffer buffer, int bufferIndex, IList<Token> tokens, int fromIndex, int toIndex, int actingVersion);
		void OnBeginComposite(Token fieldToken, IList<Token> tokens, int fromIndex, int toIndex);
		void OnEndComposite(Token fieldToken, IList<Token> tokens, int fromIndex, int toIndex);
		void OnBeginGroup(Token token, int groupIndex, int numInGroup);
		void OnEndGroup(Token token, int groupIndex, int numInGroup);
		void OnVarData(Token fieldToken, DirectBuffer buffer, int bufferIndex, int length, Token typeToken);
	}
}
