using System;

namespace Shared.Classes
{
    /// <summary>
    /// Event arguments that carry one value.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public T Value { get; set; }

        public EventArgs()
        {
        }

        public EventArgs(T value)
        {
            Value = value;
        }
    }
}
