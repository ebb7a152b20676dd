/*
 * Carries a symbol's high and low prices in one of two forms. The tagged form uses Serialize and
 * the two-argument Deserialize. The old fixed layout places two 4-byte floats after the base's
 * old-format block.
 */
using System;

namespace Garmedex.Messages
{
  public class MsgHighLow : MsgFeedSymbolBase
  {
    static MsgHighLow() { SetFieldIndex(typeof(MsgHighLow)); }

    protected static readonly int HIGH;
    protected static readonly int LOW;

    public Property<double> High;
    public Property<double> Low;

    public MsgHighLow() {}
    public MsgHighLow(Byte[] buffer, int offset) : base(buffer, offset) { }
    public MsgHighLow(Byte[] buffer, int index, bool vTable) : base(buffer, index, vTable) { }

    public override void Deserialize(Byte[] buffer, int index)
    {
      base.Deserialize(buffer, index);
      Get(HIGH, ref High);
      Get(LOW, ref Low);
    }

    public override void Deserialize(byte[] buff, int index, bool vTable)
    {
      base.Deserialize(buff, index, vTable);
      // Starts after base.OldSize, not this class's OldSize, which already counts these 8 bytes.
      int fieldindex = index + base.OldSize(vTable);
      High = BitConverter.ToSingle(buff, fieldindex);
      Low = BitConverter.ToSingle(buff, fieldindex + 4);
    }

    public override byte[] Serialize()
    {
      base.Serialize();
      Set(HIGH, High);
      Set(LOW, Low);
      return Data;
    }

    // outputs old format message with/without vTable
    public override byte[] ToByteArray(bool vTable)
    {
      Byte[] buffer = base.ToByteArray(vTable);
      int fieldind = base.OldSize(vTable);
      // Narrowing to float keeps single precision only, so 0.1 is written as the nearest float.
      OldSetFloat(buffer, (float)(double)High, fieldind);
      OldSetFloat(buffer, (float)(double)Low, fieldind + 4);
      return buffer;
    }

    public override CS_MESSAGE Type => CS_MESSAGE.HIGH_LOW;

    public override void Clear()
    {
      base.Clear();
      High.Clear();
      Low.Clear();
    }

    /// <summary>
    /// The two floats add 8 bytes to the base's old-format size.
    /// </summary>
    protected override int OldSize(bool vTable) => base.OldSize(vTable) + 2 * sizeof(float);
  }
}
