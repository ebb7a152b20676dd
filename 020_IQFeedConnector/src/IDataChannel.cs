/// <summary>
/// Untyped channel contract: a connection check, an object-valued read, and a reset.
/// </summary>
internal interface IDataChannel
{
  bool IsConnected();
  object GetValue();
  void Reset();
}
