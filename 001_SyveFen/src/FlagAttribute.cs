/*
 * Attribute for any target, allowed once per target and inherited, that carries one bool set by
 * its constructor and read back through GetFlag.
 */
using System;
using System.Linq;

[AttributeUsage(AttributeTargets.All,
   AllowMultiple = false, Inherited = true)]
public sealed class FlagAttribute : Attribute
{
    private bool flag;
    public FlagAttribute(bool isReadOnly)
    {
        SetFlag(isReadOnly);
    }

    public bool GetFlag() 
    { 
        return flag; 
    }

    private void SetFlag(bool value) 
    { 
        flag = value; 
    }

    /// <summary>
    /// Two instances are equal when their flags match; any other object compares unequal.
    /// </summary>
    public override bool Equals(object obj)
    {
        FlagAttribute _obj = obj as FlagAttribute;

        if (_obj != null)
        {
            return _obj.GetFlag() == this.GetFlag();
        }
        return false;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}
