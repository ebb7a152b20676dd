/// <summary>
/// Contracts for state objects that report readiness, return a value and reset, plus factories that
/// create them; the generic interfaces hide the untyped CreateState and GetValue with typed ones.
/// </summary>
internal interface IStartable
{
    void Initialize();
}

internal interface IStateHandler
{
    bool IsReady();
    object GetValue();
    void Reset();
}

internal interface IInstanceSource
{
    IStateHandler CreateState();
}

internal interface IValueFactory<T> : IInstanceSource
{
    new ITypedState<T> CreateState();
}

internal interface ITypedState<T> : IStartable, IStateHandler
{
    new T GetValue();
}

internal abstract class ChartSourceBase
{
    public abstract ItemKind GetItemKind();
}
