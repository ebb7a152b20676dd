/// <summary>The connection a SessionState holds; its holders only store and hand it back.</summary>
internal sealed class ConnectionInfo
{
}
