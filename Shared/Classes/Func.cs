namespace Shared.Classes
{
    /// <summary>A callback without arguments or result.</summary>
    public delegate void Func();
}
