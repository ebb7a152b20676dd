/*
 * Enumerates five logger kinds with implicit values, Config being zero.
 */
namespace OBVENO.Common.Logging
{
    public enum LoggerType
    {
        Config,
        Xml,
        FileAppender,
        Trace,
        WithSugarbase
    }
}
