using System;
using System.Collections.Generic;

namespace Shared.Classes
{
    /// <summary>
    /// Callbacks that wait for a key, each with its own tag (e.g. "call me when block X is ready").
    /// <see cref="TryCall"/> runs the callbacks of a key, framed by BeginCallingCallbacks and
    /// EndCallingCallbacks.
    /// </summary>
    public class KeyEventTagHandler<TKey, TTag>
    {
        private readonly Dictionary<TKey, List<Pair<FuncIn<object, TKey, TTag>, TTag>>> _callbacks =
            new Dictionary<TKey, List<Pair<FuncIn<object, TKey, TTag>, TTag>>>();

        public event EventHandler<EventArgs<TKey>> BeginCallingCallbacks;
        public event EventHandler<EventArgs<TKey>> EndCallingCallbacks;

        /// <summary>Number of keys for which callbacks wait.</summary>
        public int Count
        {
            get { lock (_callbacks) return _callbacks.Count; }
        }

        public void RegisterCallbackWithTag(TKey key, FuncIn<object, TKey, TTag> callback, TTag tag)
        {
            if (callback == null)
                throw new ArgumentNullException("callback");
            lock (_callbacks)
            {
                List<Pair<FuncIn<object, TKey, TTag>, TTag>> list;
                if (!_callbacks.TryGetValue(key, out list))
                {
                    list = new List<Pair<FuncIn<object, TKey, TTag>, TTag>>();
                    _callbacks.Add(key, list);
                }
                list.Add(new Pair<FuncIn<object, TKey, TTag>, TTag>(callback, tag));
            }
        }

        public bool ContainsKey(TKey key)
        {
            lock (_callbacks) return _callbacks.ContainsKey(key);
        }

        /// <summary>
        /// Calls the callbacks that wait for the key; with bRemove they are called only this once.
        /// Returns false when none waits.
        /// </summary>
        public bool TryCall(object sender, TKey key, bool bRemove)
        {
            List<Pair<FuncIn<object, TKey, TTag>, TTag>> list;
            lock (_callbacks)
            {
                if (!_callbacks.TryGetValue(key, out list))
                    return false;
                if (bRemove)
                    _callbacks.Remove(key);
                else
                    list = new List<Pair<FuncIn<object, TKey, TTag>, TTag>>(list);
            }

            EventHandler<EventArgs<TKey>> begin = BeginCallingCallbacks;
            if (begin != null)
                begin(sender, new EventArgs<TKey>(key));
            try
            {
                foreach (Pair<FuncIn<object, TKey, TTag>, TTag> entry in list)
                    entry.value1(sender, key, entry.value2);
            }
            finally
            {
                EventHandler<EventArgs<TKey>> end = EndCallingCallbacks;
                if (end != null)
                    end(sender, new EventArgs<TKey>(key));
            }
            return true;
        }

        public void Clear()
        {
            lock (_callbacks) _callbacks.Clear();
        }
    }
}
