/*
 * Lets a pooled object be reset through Clear before it is handed out again.
 */
namespace Garmedex.Messages
{
    public interface IPoolable
    {
        void Clear();
    }
}
