/// <summary>
/// Feed source whose GetChannel hides the inherited one and returns a typed channel.
/// </summary>
internal interface IFeedSource<T> : IChannelSource
{
  new IValueChannel<T> GetChannel();
}
