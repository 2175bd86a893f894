using System.Collections.Generic;

namespace Shared.Classes
{
    /// <summary>
    /// Events by key: handlers are added with <c>handler[key] += ...</c> and only the handlers of
    /// the key that is invoked are called.
    /// </summary>
    public class KeyEventHandler<TKey, TArgs>
    {
        /// <summary>A handler registered under a key.</summary>
        public delegate void Handler(object sender, TKey key, TArgs args);

        private readonly Dictionary<TKey, Handler> _handlers = new Dictionary<TKey, Handler>();

        public Handler this[TKey key]
        {
            get
            {
                lock (_handlers)
                {
                    Handler handler;
                    _handlers.TryGetValue(key, out handler);
                    return handler;
                }
            }
            set
            {
                lock (_handlers)
                {
                    if (value == null)
                        _handlers.Remove(key);
                    else
                        _handlers[key] = value;
                }
            }
        }

        /// <summary>Whether any handler waits for the key.</summary>
        public bool ContainsInvocation(TKey key)
        {
            return this[key] != null;
        }

        /// <summary>Calls the handlers of the key; none there is an error.</summary>
        public void Invoke(TKey key, object sender, TArgs args)
        {
            Handler handler = this[key];
            if (handler == null)
                throw new KeyNotFoundException("No handler for " + key);
            handler(sender, key, args);
        }

        /// <summary>Calls the handlers of the key if there are any; returns whether there were.</summary>
        public bool TryInvoke(TKey key, object sender, TArgs args = default(TArgs))
        {
            Handler handler = this[key];
            if (handler == null)
                return false;
            handler(sender, key, args);
            return true;
        }
    }
}
