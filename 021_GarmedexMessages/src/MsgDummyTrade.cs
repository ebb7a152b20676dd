/*
 * Defines an execution message that differs from its base only in its message type tag.
 * Serialization, old-format output and the old-format size all pass straight through to the
 * execution message.
 */
using Garmedex.Types;

namespace Garmedex.Messages
{
  public class MsgDummyTrade : MsgExecution
  {
    static MsgDummyTrade() { SetFieldIndex(typeof(MsgDummyTrade)); }

    public MsgDummyTrade() {}
    public MsgDummyTrade(byte[] buffer, int offset) : base(buffer, offset) { }
    public MsgDummyTrade(byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) { }

    public override byte[] Serialize()
    {
      base.Serialize();
      return Data;
    }

    // outputs old format message with/without vTable
    public override byte[] ToByteArray(bool vTable)
    {
      byte[] buff = base.ToByteArray(vTable);
      return buff;
    }

    public override CS_MESSAGE Type => CS_MESSAGE.DUMMY_TRADE;

    /// <summary>
    /// Adds no bytes, so this message's old-format layout is the same as an execution's.
    /// </summary>
    protected override int OldSize(bool vTable) => base.OldSize(vTable);
  }
}
