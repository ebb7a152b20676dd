using System.Collections.Generic;

namespace OBVENO.Common.Collections
{
    /// <summary>
    ///     A collection whose members all lock <see cref="SyncRoot"/>.
    /// </summary>
    public interface ISyncCollection<T> : ICollection<T>
    {
        object SyncRoot { get; }
    }
}
