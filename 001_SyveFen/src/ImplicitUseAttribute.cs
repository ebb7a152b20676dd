/*
 * Declares an attribute that can be placed once on any kind of target and is inherited by derived
 * targets, carrying one use-kind flag value and one use-target flag value. Both are set only in
 * the constructors, because the setters are private, so the values are fixed once the attribute is
 * built.
 */
using System;

[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
public sealed class ImplicitUseAttribute : Attribute
{
    /* ======================================= Methods ======================================= */

    public ImplicitUseAttribute()
        : this(SyveFen.Annotations.ImplicitUseKindFlags.Default, SyveFen.Annotations.ImplicitUseTargetFlags.Default)
    {
    }

    /// <summary>
    /// The parameterless constructor chains here with both Default flags.
    /// </summary>
    public ImplicitUseAttribute(SyveFen.Annotations.ImplicitUseKindFlags kindFlags,
        SyveFen.Annotations.ImplicitUseTargetFlags targetFlags)
    {
        this.SetUseKind(kindFlags);
        this.SetUseTarget(targetFlags);
    }

    public SyveFen.Annotations.ImplicitUseKindFlags GetUseKind()
    {
        ImplicitUseAttribute attribute = this;
        return attribute.useKind;
    }

    void SetUseKind(SyveFen.Annotations.ImplicitUseKindFlags kindFlags)
    {
        this.useKind = kindFlags;
    }

    public SyveFen.Annotations.ImplicitUseTargetFlags GetUseTarget()
    {
        ImplicitUseAttribute attribute = this;
        return attribute.useTarget;
    }

    void SetUseTarget(SyveFen.Annotations.ImplicitUseTargetFlags targetFlags)
    {
        this.useTarget = targetFlags;
    }

    /* ======================================= Fields ======================================= */

    SyveFen.Annotations.ImplicitUseKindFlags useKind;

    SyveFen.Annotations.ImplicitUseTargetFlags useTarget;
}
