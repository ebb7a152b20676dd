/*
 * Defines three named server kinds, numbered 0, 1 and 2 in declaration order.
 */
namespace RithmicPlusConnector;

public enum RithmicServerType
{
	Test,
	Rithmic01,
	RithmicPaper
}
