// Stand-in for XNA Framework 3.1's ContentManager: finds an asset's .xnb file under RootDirectory
// but cannot read XNA's compiled content format, so Load reports that it cannot load (see README).
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager : IDisposable
    {
        public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, string.Empty) { }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            if (serviceProvider == null) throw new ArgumentNullException(nameof(serviceProvider));
            RootDirectory = rootDirectory ?? throw new ArgumentNullException(nameof(rootDirectory));
        }

        public string RootDirectory { get; set; }

        public virtual T Load<T>(string assetName)
        {
            if (string.IsNullOrEmpty(assetName)) throw new ArgumentNullException(nameof(assetName));
            string path = Path.Combine(RootDirectory, assetName + ".xnb");
            if (!File.Exists(path))
                throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.", new FileNotFoundException(null, path));
            throw new ContentLoadException("Error loading \"" + assetName + "\". The XNA stand-in reads no compiled content (.xnb).");
        }

        public virtual void Unload() { }

        public void Dispose()
        {
            Unload();
        }
    }
}
