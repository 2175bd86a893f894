namespace Shared.Interfaces.Delegates
{
    /// <summary>A callback without arguments or result.</summary>
    public delegate void SimpleVoid();
}
