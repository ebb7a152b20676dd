/*
 * Marks a class with implicit-use kind and target flags, at most once per class and inherited by
 * subclasses. Both flags are set only by the constructor through private setters, so they cannot
 * change after construction and are read through the public getters.
 */
using System;
using SyveFen.Annotations;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public sealed class UsageHintAttribute : Attribute
{
    private ImplicitUseKindFlags _kindFlags;
    private ImplicitUseTargetFlags _targetFlags;

    [ImplicitUse]
    public UsageHintAttribute(ImplicitUseKindFlags kindFlags, ImplicitUseTargetFlags targetFlags)
    {
        SetKindFlags(kindFlags);
        SetTargetFlags(targetFlags);
    }

    public ImplicitUseKindFlags GetKindFlags()
    {
        return _kindFlags;
    }

    private void SetKindFlags(ImplicitUseKindFlags kindFlags)
    {
        _kindFlags = kindFlags;
    }

    public ImplicitUseTargetFlags GetTargetFlags()
    {
        return _targetFlags;
    }

    private void SetTargetFlags(ImplicitUseTargetFlags targetFlags)
    {
        _targetFlags = targetFlags;
    }
}
