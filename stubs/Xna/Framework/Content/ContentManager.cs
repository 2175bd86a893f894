// Stand-in for XNA Framework 3.1's ContentManager: finds an asset's .xnb file under RootDirectory but
// reads no compiled content. A Model asset whose file is there loads as a model of one bone and one
// mesh part that draws nothing (the renderer stand-in draws nothing anyway); other asset types, and
// missing files, raise ContentLoadException as XNA does (see README).
using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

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
            string path = Path.Combine(RootDirectory, assetName + ".xnb").Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(path))
                throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.", new FileNotFoundException(null, path));
            if (typeof(T) == typeof(Model))
            {
                ModelBone root = new ModelBone(0, null, Matrix.Identity);
                ModelMesh mesh = new ModelMesh(root, new[] { new ModelMeshPart() });
                return (T)(object)new Model(new[] { root }, new[] { mesh });
            }
            throw new ContentLoadException("Error loading \"" + assetName + "\". The XNA stand-in reads no compiled " + typeof(T).Name + " content.");
        }

        public virtual void Unload() { }

        public void Dispose()
        {
            Unload();
        }
    }
}
