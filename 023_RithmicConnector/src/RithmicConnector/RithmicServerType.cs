/*
 * Declares three selectable server kinds, with underlying values 0, 1 and 2 in order.
 */
namespace RithmicConnector
{
    public enum RithmicServerType
    {
        Test,
        Rithmic01,
        RithmicPaper
    }
}
