namespace Shared.Classes
{
    /// <summary>A callback that returns a TResult for its argument.</summary>
    public delegate TResult FuncOut<out TResult, in T>(T arg);
}
