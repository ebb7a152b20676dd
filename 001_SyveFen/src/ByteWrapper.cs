/*
 * Holds one byte as a ValueNode and converts values of other kinds into it. SetValue(object)
 * narrows boxed numbers with casts and passes anything else to Convert.ToByte. Merge reads the
 * other node's kind, casts that node to its matching class to get its value, and narrows that
 * value the same way. Clone and Merge both carry the runtime type over along with the value.
 */
using System;

internal sealed class ByteWrapper : ValueNode
    {
        private byte _value;

        public byte GetValue8()
        {
            return _value;
        }

        public void SetValue(byte value)
        {
            _value = value;
        }

        /// <summary>
        /// The clone gets the same byte and runtime type as a separate object, so changing it
        /// leaves this node untouched.
        /// </summary>
        public override ValueNode Clone()
        {
            ByteWrapper clone = new ByteWrapper();
            
            clone.SetValue(_value);
            clone.SetRuntimeType(GetRuntimeType());
            return clone;
        }

        public override object GetValue()              { return GetValue8(); }
        public override ValueKind GetKind()            { return ValueKind.Byte; }

        /// <summary>
        /// Each boxed type is tested and unboxed to its exact type before the cast, because
        /// unboxing straight to byte would throw InvalidCastException. Integer casts keep only the
        /// low eight bits, so int 300 becomes 44.
        /// </summary>
        public override void SetValue(object obj)
        {
            if (obj is short)  { SetValue((byte)(short)obj); return; }
            if (obj is int)    { SetValue((byte)(int)obj); return; }
            if (obj is long)   { SetValue((byte)(long)obj); return; }
            if (obj is ushort) { SetValue((byte)(ushort)obj); return; }
            if (obj is uint)   { SetValue((byte)(uint)obj); return; }
            if (obj is ulong)  { SetValue((byte)(ulong)obj); return; }
            if (obj is float)  { SetValue((byte)(float)obj); return; }
            if (obj is double) { SetValue((byte)(double)obj); return; }

            // Remaining types, such as byte, bool, decimal or string, go through Convert.ToByte,
            // which throws OverflowException instead of wrapping when the value lies outside 0 to
            // 255.
            SetValue(Convert.ToByte(obj));
        }
        
        /// <summary>
        /// Overwrites this node with the other node's value and returns this, so calls can be
        /// chained. Each case casts other to the class paired with its kind, so a node whose class
        /// does not match the kind it reports raises InvalidCastException.
        /// </summary>
        public override ValueNode Merge(ValueNode other)
        {
            // The runtime type is copied before the switch, so it has already been replaced when
            // an unlisted kind throws below.
            SetRuntimeType(other.GetRuntimeType());
            
            switch(other.GetKind())
            {
                case ValueKind.Boolean:
                                       // A boolean converts to 1 for true and 0 for false.
                                       SetValue(Convert.ToByte(((ByteValue)other).GetBoolean()));
                                       break;
                case ValueKind.Byte:   SetValue(((ByteWrapper)other).GetValue8()); break;
                case ValueKind.Int16:
                                       SetValue((byte)((ShortValue)other).GetValue2());
                                       break;
                case ValueKind.Int32:
                                       SetValue((byte)((IntegerValue)other).GetInt());
                                       break;
                case ValueKind.Int64:
                                       SetValue((byte)((LongValue)other).GetLong());
                                       break;
                case ValueKind.Double:
                                       SetValue((byte)((DoubleValue)other).GetDouble());
                                       break;
                case ValueKind.Enum:
                                       // Enum values, like Object values below, go through
                                       // Convert.ToByte, so out-of-range values throw instead of
                                       // being narrowed as the plain casts in the other cases are.
                                       SetValue(Convert.ToByte(((EnumValueHolder)other).GetValue5()));
                                       break;
                case ValueKind.SByte:
                                       SetValue((byte)((SByteHolder)other).GetSByte());
                                       break;
                case ValueKind.Single:
                                       SetValue((byte)((FloatSetting)other).GetAmount());
                                       break;
                case ValueKind.IntPtr:
                                       // The native handle is narrowed through int before the byte
                                       // cast, while the UIntPtr case below goes through uint.
                                       SetValue((byte)(int)((NativeHandleValue)other).GetNativeHandle());
                                       break;
                case ValueKind.UIntPtr:
                                       SetValue((byte)(uint)((UIntPtrValue)other).GetUIntPtr());
                                       break;
                case ValueKind.UInt16:
                                       SetValue((byte)((UShortValue)other).GetValue6());
                                       break;
                case ValueKind.UInt32:
                                       SetValue((byte)((DoubleHolder)other).GetRawValue());
                                       break;
                case ValueKind.UInt64:
                                       SetValue((byte)((UnsignedValue)other).GetValue4());
                                       break;
                case ValueKind.Object:
                                       SetValue(Convert.ToByte(((ObjectValueContainer)other).GetStoredValue()));
                                       break;
                // A kind without a case here throws ArgumentOutOfRangeException.
                default:               throw new ArgumentOutOfRangeException();
            }

            return this;
        }
    }
