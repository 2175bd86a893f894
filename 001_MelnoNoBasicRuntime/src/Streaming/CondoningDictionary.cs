/*
 * Dictionary whose Add stores the value even when the key already exists, replacing the old one
 * instead of throwing; with a debugger attached, a duplicate key first breaks into it.
 */
using System.Collections.Generic;

namespace MelnoNo.BasicRuntime.Streaming
{
    public class CondoningDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        /// <summary>
        /// Hugs it all!
        /// </summary>
        new public void Add(TKey key, TValue value)
        {
            if (System.Diagnostics.Debugger.IsAttached && (this.ContainsKey(key)))
            {
                System.Diagnostics.Debugger.Break();
            }
            this[key] = value;
        }
    }
}
