/// <summary>
/// Supplies a data channel; IFeedSource narrows it to a typed one.
/// </summary>
internal interface IChannelSource
{
  IDataChannel GetChannel();
}
