using System;
using System.Collections.Generic;

namespace Shared.CCF3
{
    /// <summary>
    /// The address a part of a (distributed) model is streamed from. MainURL is the model that was
    /// opened (its Url is null); every other part is the instance GetInstance hands out for its
    /// address, one per address, so instances compare by reference as well as by value. A part
    /// also equals the string of its address (the main model equals ""), which is how a
    /// serialized object id finds its part again.
    /// </summary>
    public sealed class ModelUrl
    {
        private static readonly Dictionary<string, ModelUrl> _dicInstances = new Dictionary<string, ModelUrl>(StringComparer.Ordinal);

        public static readonly ModelUrl MainURL = new ModelUrl(null);

        public string Url { get; private set; }

        public string Name { get; set; }

        private ModelUrl(string url)
        {
            Url = url;
        }

        public static ModelUrl GetInstance(string url)
        {
            if (string.IsNullOrEmpty(url))
                return MainURL;
            lock (_dicInstances)
            {
                ModelUrl instance;
                if (!_dicInstances.TryGetValue(url, out instance))
                {
                    instance = new ModelUrl(url);
                    _dicInstances.Add(url, instance);
                }
                return instance;
            }
        }

        /// <summary>
        /// The instance of url (MainURL for null), named name.
        /// </summary>
        public static ModelUrl GetInstance(string url, string name)
        {
            ModelUrl instance = GetInstance(url);
            instance.Name = name;
            return instance;
        }

        /// <summary>
        /// True when url is the part addressed by urlFilter; a null filter matches every part.
        /// </summary>
        public static bool MatchesFilter(string urlFilter, ModelUrl url)
        {
            if (urlFilter == null)
                return true;
            return url != null && url.Equals(urlFilter);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            string str = obj as string;
            if (str != null)
                return string.Equals(Url ?? "", str, StringComparison.Ordinal);
            ModelUrl other = obj as ModelUrl;
            return other != null && string.Equals(Url, other.Url, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return Url == null ? 0 : Url.GetHashCode();
        }

        public override string ToString()
        {
            return Url ?? "";
        }
    }
}
