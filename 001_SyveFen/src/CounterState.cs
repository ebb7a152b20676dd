/// <summary>
/// Holds a mutable integer count and an on/off flag behind plain getters and setters, with no
/// validation or locking.
/// </summary>
sealed class CounterState
{
    private int count;
    private bool isActive;
    public int GetCount()
    {
        return this.count;
    }
    public void SetCount(int value)
    {
        this.count = value;
    }
    public bool IsActive()
    {
        return this.isActive;
    }
    public void SetActive(bool value)
    {
        this.isActive = value;
    }
}
