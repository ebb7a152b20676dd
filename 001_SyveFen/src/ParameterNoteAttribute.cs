/*
 * Attaches a text note to a method parameter, stored at construction and read back through
 * GetNote, with at most one note per parameter.
 */
using System;

[AttributeUsage(AttributeTargets.Parameter)]
public sealed class ParameterNoteAttribute : Attribute
{
    #region Fields

    private string _name;

    public ParameterNoteAttribute(string name)
    {
        SetNote(name);
    }

    #endregion

    #region Methods

    public string GetNote()
    {
        return _name;
    }

    private void SetNote(string name)
    {
        _name = name;
    }

    #endregion
}
