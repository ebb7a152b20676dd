/*
 * Holds one OHLC bar with its time and converts it to and from binary. The constructor reads the
 * time as an Int32 and then Open, High, Low and Close as doubles, and ToBytes writes the same
 * fields in the same order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using OBVENO.Types;

public sealed class SerializedBar
{
    public double Open;
    public double High;
    public double Low;
    public double Close;
    public DateTime Time;
    public SerializedBar(BinaryReader reader)
    {
        // The reads must stay in the order ToBytes writes; any change shifts every later field.
        this.Time = TimeHelper.ConvertTime(reader.ReadInt32());
        this.Open = reader.ReadDouble();
        this.High = reader.ReadDouble();
        this.Low = reader.ReadDouble();
        this.Close = reader.ReadDouble();
    }
    public List<byte> ToBytes()
    {
        List<byte> byteList = new List<byte>();
        // The four doubles take 8 bytes each, so a record is 32 bytes plus whatever the time value
        // encodes to.
        byteList.AddRange((IEnumerable<byte>)BitConverter.GetBytes(TimeHelper.ConvertTime(this.Time)));
        byteList.AddRange((IEnumerable<byte>)BitConverter.GetBytes(this.Open));
        byteList.AddRange((IEnumerable<byte>)BitConverter.GetBytes(this.High));
        byteList.AddRange((IEnumerable<byte>)BitConverter.GetBytes(this.Low));
        byteList.AddRange((IEnumerable<byte>)BitConverter.GetBytes(this.Close));
        return byteList;
    }
}
