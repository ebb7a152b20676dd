/*
 * A value node of kind State that wraps another ValueNode. Merge accepts only another State node
 * and takes both its runtime type and its wrapped state. Clone copies the runtime type and hands
 * the same wrapped state to the new snapshot without cloning that state.
 */
using System;

internal sealed class StateSnapshot : NullValue
{
    private ValueNode _state;

    public ValueNode GetState()
    {
        return _state;
    }

    public void SetState(ValueNode state)
    {
        _state = state;
    }

    public override ValueKind GetKind()
    {
        return ValueKind.State;
    }

    public override ValueNode Merge(ValueNode other)
    {
        // The runtime type is taken before the kind is checked, so a non-State argument still
        // changes it before the exception is thrown.
        SetRuntimeType(other.GetRuntimeType());
        var kind = other.GetKind();
        if (kind == ValueKind.State)
        {
            SetState(((StateSnapshot)other).GetState());
        }
        else
        {
            throw new ArgumentOutOfRangeException();
        }

        return this;
    }

    public override ValueNode Clone()
    {
        var snapshot = new StateSnapshot();
        snapshot.SetState(GetState());
        snapshot.SetRuntimeType(GetRuntimeType());
        return snapshot;
    }
}
