/*
 * Decodes a block of typed binary records into one Message per row and raises each row. Each
 * record carries a type and a byte size, and its values fill the row's fields in order. When a
 * record holds more values than fit in the current row, the full row is raised mid-record and a
 * new row is begun.
 */
using System;
using OBVENO.Common.Logging;
using OBVENO.QuikConnector.Schemas;

internal sealed class QuikRowHandler : SchemeHandlerBase
{
  public QuikRowHandler(Scheme scheme) : base(scheme)
  {
  }

  protected override void HandleMessage(string item, ByteReader reader, short rowCount, short fieldCount)
  {
    this.LogDebug("Received {0} message with {1} rows {2} fields", Scheme.TableName, rowCount, fieldCount);

    for (var r = 0; r < rowCount; r++)
    {
      var m = new Message(Scheme);
      // SequenceField holds the row index r within this block.
      m.Add(SchemaFields.SequenceField, r);

      var fieldIndex = 0;

      do
      {
        var type = reader.ReadType();
        var size = reader.ReadInt16();

        if (type == RecordType.Table)
        {
          // Table records are skipped. Here continue jumps to the fieldIndex test, so a table
          // record uses no field slot.
          reader.Skip(size);
          continue;
        }

        var curRead = 0;

        do
        {
          switch (type)
          {
            case RecordType.Double:
              var fd = GetField(fieldIndex);
              // Each double takes 8 bytes and is converted to decimal, which throws
              // OverflowException for values outside decimal's range.
              var value = (decimal)(double)reader.ReadDouble();
              m[fd] = value;

              curRead += 8;
              break;
            case RecordType.String:
              var fs = GetField(fieldIndex);
              var str = reader.ReadString();
              m[fs] = str;

              // Counted as one length byte plus one byte per character.
              curRead += 1 + str.Length;
              break;
            case RecordType.Bit:
            case RecordType.Error:
            case RecordType.Blank:
            case RecordType.Int:
            case RecordType.JsonDocument:
              throw new InvalidOperationException("Not implemented");
            default:
              throw new ArgumentOutOfRangeException();
          }

          fieldIndex++;

          // A record may run on into the next row, so a full row is raised and a new one begun.
          if (fieldIndex == fieldCount && curRead < size)
          {
            this.LogDebug("Message: {0}", m);
            RaiseMessageReceived(m);

            // With fieldCount 2 and one Double record of size 32, four values arrive. Row 0 is
            // raised here, row 1 is raised after the loops, and the for loop then moves r to 2.
            r++;
            m = new Message(Scheme);
            m.Add(SchemaFields.SequenceField, r);
            fieldIndex = 0;
          }
        }
        while (curRead < size);
      }
      while (fieldIndex < fieldCount);

      this.LogDebug("Message: {0}", m);

      RaiseMessageReceived(m);
    }
  }
}
