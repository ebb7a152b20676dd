/// <summary>
/// Wraps an int counter in a reference type for shared updates.
/// </summary>
public class CounterHolder
{
    public int Counter;

    public CounterHolder(int counter)
    {
        Counter = counter;
    }
}
