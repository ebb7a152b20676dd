using System.Collections.Generic;

/// <summary>The type modifiers of a signature, as TypeSignatureHelper pushes and pops them.</summary>
internal sealed class ValueStack<T> : Stack<T>
{
}
