/*
 * Defines three message types that extend MsgInfo, MsgLevel1 and MsgLevel2, each adding one
 * integer UserID and otherwise built the same way. Each class adds UserID to the indexed form
 * under its own USERID index, which is set by SetFieldIndex in its static constructor. Each also
 * adds UserID to the fixed-offset form as four bytes right after the base block, growing OldSize
 * by 4. Every method calls its base first, so the inherited fields are handled before UserID.
 */
using System;

namespace Garmedex.Messages {

  /// <summary>
  /// Adds UserID to MsgInfo and reports itself as RECOVER_INFO_SEQUENCE.
  /// </summary>
  public class MsgRecoverInfoSequence : MsgInfo {
    protected static readonly int USERID;
    public Property<int> UserID;

    static MsgRecoverInfoSequence() {
      SetFieldIndex(typeof(MsgRecoverInfoSequence));
    }

    public MsgRecoverInfoSequence() { }

    public MsgRecoverInfoSequence(byte[] buffer, int offset)
      : base(buffer, offset) {
    }

    public MsgRecoverInfoSequence(byte[] buffer, int index, bool vTable)
      : base(buffer, index, vTable){
    }

    public override void Deserialize(byte[] buffer, int index) {
      base.Deserialize(buffer, index);
      Get(USERID, ref UserID);
    }

    public override void Deserialize(byte[] buff, int index, bool vTable) {
      base.Deserialize(buff, index, vTable);
      // UserID sits at index plus the base's size. With a base block of N bytes, a message at
      // index 10 keeps UserID in bytes 10+N through 13+N.
      var pos = index + base.OldSize(vTable);
      UserID = BitConverter.ToInt32(buff, pos);
    }

    public override byte[] Serialize() {
      base.Serialize();
      Set(USERID, UserID);
      return Data;
    }

    public override byte[] ToByteArray(bool vTable) {
      var buff = base.ToByteArray(vTable);
      // The offset is relative to 0 because the buffer comes fresh from base.ToByteArray; it must
      // match the read offset in Deserialize(buff, index, vTable).
      var pos = base.OldSize(vTable);
      OldSetInt(buff, UserID, pos);
      return buff;
    }

    public override CS_MESSAGE Type {
      get { return CS_MESSAGE.RECOVER_INFO_SEQUENCE; }
    }

    public override void Clear() {
      base.Clear();
      UserID.Clear();
    }

    protected override int OldSize(bool vTable) {
      // The 4 added bytes are the single int UserID.
      return base.OldSize(vTable) + 4;
    }

  }

  /// <summary>
  /// Same layout as MsgRecoverInfoSequence but built on MsgLevel1: UserID takes the indexed slot
  /// USERID and the four bytes after the base block.
  /// </summary>
  public class MsgRecoverLevel1Sequence : MsgLevel1 {
    protected static readonly int USERID;
    public Property<int> UserID;

    static MsgRecoverLevel1Sequence() {
      SetFieldIndex(typeof(MsgRecoverLevel1Sequence));
    }

    public MsgRecoverLevel1Sequence() { }

    public MsgRecoverLevel1Sequence(byte[] buffer, int offset)
      : base(buffer, offset) {
    }

    public MsgRecoverLevel1Sequence(byte[] buffer, int index, bool vTable)
      : base(buffer, index, vTable) {
    }

    public override void Deserialize(byte[] buffer, int index) {
      base.Deserialize(buffer, index);
      Get(USERID, ref UserID);
    }

    public override void Deserialize(byte[] buff, int index, bool vTable) {
      base.Deserialize(buff, index, vTable);
      // Reads at index plus MsgLevel1's fixed size, which must agree with the position ToByteArray
      // writes to.
      var pos = index + base.OldSize(vTable);
      UserID = BitConverter.ToInt32(buff, pos);
    }

    public override byte[] Serialize() {
      base.Serialize();
      Set(USERID, UserID);
      return Data;
    }

    public override byte[] ToByteArray(bool vTable) {
      var buff = base.ToByteArray(vTable);
      var pos = base.OldSize(vTable);
      OldSetInt(buff, UserID, pos);
      return buff;
    }

    public override CS_MESSAGE Type {
      get { return CS_MESSAGE.RECOVER_LEVEL1_SEQUENCE; }
    }

    public override void Clear() {
      base.Clear();
      UserID.Clear();
    }

    protected override int OldSize(bool vTable) {
      return base.OldSize(vTable) + 4;
    }

  }

  /// <summary>
  /// Same layout again, built on MsgLevel2 and reported as RECOVER_LEVEL2_SEQUENCE.
  /// </summary>
  public class MsgRecoverLevel2Sequence : MsgLevel2 {
    protected static readonly int USERID;
    public Property<int> UserID;

    static MsgRecoverLevel2Sequence() {
      SetFieldIndex(typeof(MsgRecoverLevel2Sequence));
    }

    public MsgRecoverLevel2Sequence() { }

    public MsgRecoverLevel2Sequence(byte[] buffer, int offset)
      : base(buffer, offset) {
    }

    public MsgRecoverLevel2Sequence(byte[] buffer, int index, bool vTable)
      : base(buffer, index, vTable) {
    }

    public override void Deserialize(byte[] buffer, int index) {
      base.Deserialize(buffer, index);
      Get(USERID, ref UserID);
    }

    public override void Deserialize(byte[] buff, int index, bool vTable) {
      base.Deserialize(buff, index, vTable);
      // Reads UserID from the four bytes just past MsgLevel2's block.
      var pos = index + base.OldSize(vTable);
      UserID = BitConverter.ToInt32(buff, pos);
    }

    public override byte[] Serialize() {
      base.Serialize();
      Set(USERID, UserID);
      return Data;
    }

    public override byte[] ToByteArray(bool vTable) {
      var buff = base.ToByteArray(vTable);
      var pos = base.OldSize(vTable);
      OldSetInt(buff, UserID, pos);
      return buff;
    }

    public override CS_MESSAGE Type {
      get { return CS_MESSAGE.RECOVER_LEVEL2_SEQUENCE; }
    }

    public override void Clear() {
      base.Clear();
      UserID.Clear();
    }

    protected override int OldSize(bool vTable) {
      return base.OldSize(vTable) + 4;
    }

  }

}
