using System;

namespace MelnoNo.BasicRuntime.Loader
{
    using Shared.CCF3;
    using Shared.Classes;
    using System.Collections.Concurrent;
    using System.Linq;

    /// <summary>
    /// Loaded textures keyed by content hash, with usage counts and per-block lists of textures
    /// whose count reached zero.
    /// </summary>
    internal interface ITextureCache : IDisposable
    {
        /// <summary>
        /// Two separate lock objects are exposed for the texture table and the hash index.
        /// </summary>
        object TextureCacheLockObj { get; }

        object TextureIndexLock { get; }

        bool TryGetLoadedTextureByHash(string textureHash, out CachedTexture value);

        void AddLoadedTextureByHash(string textureHash, CachedTexture value);

        /// <summary>
        /// Changes the usage count of a texture by value.
        /// </summary>
        int UpdateTextureUsage(string textureHash, int value);

        bool RemoveLoadedTextureByHash(string key);

        /// <summary>
        /// Records a texture that has become unused in a block, so ClearZeroReferenceTextures can
        /// release it for that block.
        /// </summary>
        void AddZeroTextureHashToBlock(BlockIdx idx, string textureHash);

        int SelectedTexture { get; set; }

        /// <summary>
        /// Tries to get the hash mapped to a url/texture offset/texture chunk size.
        /// </summary>
        /// <param name="key">A Triple{Url, offset, size}</param>
        /// <param name="hashValue">The mapped hash.</param>
        bool TryGetCachedHash(Triple<string, long, long> key, out string hashValue);

        /// <summary>
        /// Adds a mapping from url/texture offset/texture chunk size to a given hash.
        /// </summary>
        /// <param name="key">A Triple{Url, offset, size}</param>
        /// <param name="hashValue">The hash.</param>
        void AddHashToCache(Triple<string, long, long> key, string hashValue);

        /// <summary>
        /// Clears the zero reference textures inside a block
        /// </summary>
        /// <param name="idx">The idx.</param>
        void ClearZeroReferenceTextures(BlockIdx idx);

        /// <summary>
        /// Clears all zero reference textures.
        /// </summary>
        void ClearZeroReferenceTextures();
    }
}
