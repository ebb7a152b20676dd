namespace OBVENO.Types
{
    /// <summary>Two values held together (the four-value form is Pair&lt;T1, T2, T3, T4&gt;).</summary>
    public class Pair<T1, T2>
    {
        public T1 First;
        public T2 Second;

        public Pair()
        {
        }

        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }
    }
}
