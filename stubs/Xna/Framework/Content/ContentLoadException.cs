// Stand-in for XNA Framework 3.1's ContentLoadException (see README).
using System;

namespace Microsoft.Xna.Framework.Content
{
    [Serializable]
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
        public ContentLoadException(string message, Exception innerException) : base(message, innerException) { }
    }
}
