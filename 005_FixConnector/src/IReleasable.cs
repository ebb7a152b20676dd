/// <summary>
/// Declares one Release operation; IValueSource inherits it, so every typed source must implement
/// it.
/// </summary>
internal interface IReleasable
{
    void Release();
}
