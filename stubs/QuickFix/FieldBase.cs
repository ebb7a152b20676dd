// Stand-in for the QuickFix library (QuickFIX/n): the typed field bases and their FIX text forms.
using System;
using System.Globalization;
using QuickFix.Fields.Converters;

namespace QuickFix.Fields
{
    public abstract class FieldBase
    {
        public int Tag { get; }
        protected FieldBase(int tag) { Tag = tag; }
        public abstract string ToValueString();
        public abstract void Parse(string value);
        public override string ToString() => Tag + "=" + ToValueString();
    }

    public abstract class FieldBase<T> : FieldBase
    {
        public T Obj { get; set; }
        protected FieldBase(int tag, T value) : base(tag) { Obj = value; }
    }

    public class StringField : FieldBase<string>
    {
        public StringField(int tag) : base(tag, "") { }
        public StringField(int tag, string value) : base(tag, value) { }
        public override string ToValueString() => Obj;
        public override void Parse(string value) => Obj = value;
    }

    public class IntField : FieldBase<int>
    {
        public IntField(int tag) : base(tag, 0) { }
        public IntField(int tag, int value) : base(tag, value) { }
        public override string ToValueString() => Obj.ToString(CultureInfo.InvariantCulture);
        public override void Parse(string value) => Obj = int.Parse(value, CultureInfo.InvariantCulture);
    }

    public class DecimalField : FieldBase<decimal>
    {
        public DecimalField(int tag) : base(tag, 0) { }
        public DecimalField(int tag, decimal value) : base(tag, value) { }
        public override string ToValueString() => Obj.ToString(CultureInfo.InvariantCulture);
        public override void Parse(string value) => Obj = decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    public class CharField : FieldBase<char>
    {
        public CharField(int tag) : base(tag, '\0') { }
        public CharField(int tag, char value) : base(tag, value) { }
        public override string ToValueString() => Obj.ToString();
        public override void Parse(string value) => Obj = value.Length == 1 ? value[0] : throw new FormatException("Not a char: " + value);
    }

    public class BooleanField : FieldBase<bool>
    {
        public BooleanField(int tag) : base(tag, false) { }
        public BooleanField(int tag, bool value) : base(tag, value) { }
        public override string ToValueString() => Obj ? "Y" : "N";
        public override void Parse(string value) => Obj = value == "Y" ? true : value == "N" ? false : throw new FormatException("Not a boolean: " + value);
    }

    /// <summary>UTCTimestamp: yyyyMMdd-HH:mm:ss.fff.</summary>
    public class DateTimeField : FieldBase<DateTime>
    {
        public DateTimeField(int tag) : base(tag, DateTime.MinValue) { }
        public DateTimeField(int tag, DateTime value) : base(tag, value) { }
        protected virtual string Format => "yyyyMMdd-HH:mm:ss.fff";
        public override string ToValueString() => Obj.ToString(Format, CultureInfo.InvariantCulture);
        public override void Parse(string value) => Obj = DateTimeConverter.Parse(value);
    }

    public class DateOnlyField : DateTimeField
    {
        public DateOnlyField(int tag) : base(tag) { }
        public DateOnlyField(int tag, DateTime value) : base(tag, value.Date) { }
        protected override string Format => "yyyyMMdd";
    }

    public class TimeOnlyField : DateTimeField
    {
        public TimeOnlyField(int tag) : base(tag) { }
        public TimeOnlyField(int tag, DateTime value) : base(tag, value) { }
        protected override string Format => "HH:mm:ss.fff";
    }
}
