namespace Shared.Classes
{
    /// <summary>
    /// A handler registered under a key in a <see cref="KeyEventHandler{TKey,TArgs}"/>.
    /// </summary>
    public delegate void KeyEvent<TKey, TArgs>(object sender, TKey key, TArgs args);
}
