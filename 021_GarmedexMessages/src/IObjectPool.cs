namespace Garmedex.Messages
{
    /// <summary>
    /// This interface is an Object Pool.   Items of type IPoolable can be
    /// added and removed from the pool without releasing the memory.  
    /// 
    /// The basic idea behind this is to preallocate a given number of objects
    ///  and release them into the pool.  When an object is requested from the pool
    /// it will remove the object from the pool, call 'Clear', then return the,
    /// object to the user.   The user will use the object then when finished
    /// release the object back into the pool though the 'Release' function.
    /// </summary>
    public interface IObjectPool
    {
        /// <summary>
        /// The type argument chooses which kind of object is handed out.
        /// </summary>
        object Get(System.Type type);
        /// <summary>
        /// Hands an object back for reuse; the caller must not touch it afterwards.
        /// </summary>
        void Release(object o);
    }
}
