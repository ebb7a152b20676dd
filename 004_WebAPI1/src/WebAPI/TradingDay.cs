/*
 * Protobuf message for a trading day: a list of weekdays plus an optional start offset, whose
 * nullable backing field records whether it was set so serializers can omit it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;
using System.Xml.Serialization;

namespace WebAPI
{
  [Serializable]
  [ProtoContract(Name="TradingDay")]
  public class TradingDay : IExtensible
  {
    /// <summary>
    /// No setter exists, so deserialization adds items to this list in place.
    /// </summary>
    private readonly List<DayOfWeek> _day_of_week = new List<DayOfWeek>();
    private long? _start_offset;
    private IExtension extensionObject;

    public TradingDay()
    {
    }

    [ProtoMember(1, DataFormat=DataFormat.TwosComplement, Name="day_of_week", IsRequired=false)]
    public List<DayOfWeek> day_of_week
    {
      get
      {
        return this._day_of_week;
      }
    }

    [ProtoMember(2, DataFormat=DataFormat.ZigZag, Name="start_offset", IsRequired=false)]
    public long start_offset
    {
      get
      {
        // An unset offset reads as 0, indistinguishable from an explicit 0 except through
        // start_offsetSpecified.
        return this._start_offset ?? 0L;
      }
      set
      {
        this._start_offset = new long?(value);
      }
    }

    [XmlIgnore]
    [Browsable(false)]
    public bool start_offsetSpecified
    {
      get
      {
        return this._start_offset.HasValue;
      }
      set
      {
        if (value == this._start_offset.HasValue)
          return;
        // Setting true stores the current value (0 if unset); setting false clears it.
        this._start_offset = !value ? new long?() : new long?(this.start_offset);
      }
    }

    /// <summary>
    /// Serializers call this by naming convention to skip the field when unset.
    /// </summary>
    private bool ShouldSerializestart_offset()
    {
      return start_offsetSpecified;
    }

    private void Resetstart_offset()
    {
      this.start_offsetSpecified = false;
    }

    IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
    {
      // The shared helper creates the extension store only when createIfMissing is true; it keeps
      // unrecognised fields.
      return global::ProtoBuf.Extensible.GetExtensionObject(ref this.extensionObject, createIfMissing);
    }
  }
}
