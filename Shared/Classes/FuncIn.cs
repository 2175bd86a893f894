namespace Shared.Classes
{
    /// <summary>A callback that takes arguments and returns nothing.</summary>
    public delegate void FuncIn<in T>(T arg);

    /// <summary>A callback that takes two arguments and returns nothing.</summary>
    public delegate void FuncIn<in T1, in T2>(T1 arg1, T2 arg2);

    /// <summary>A callback that takes three arguments and returns nothing.</summary>
    public delegate void FuncIn<in T1, in T2, in T3>(T1 arg1, T2 arg2, T3 arg3);
}
