/*
 * Flag values combined to describe which vertex components a format includes.
 */
using System;

namespace MelnoNo.BasicRuntime
{
    [Flags]
    internal enum VertexFormats
    {
        Position = 0,
        Normal = 1,
        Texture = 2
    }
}
