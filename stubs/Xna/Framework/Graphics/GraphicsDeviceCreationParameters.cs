// Stand-in for XNA Framework 3.1's GraphicsDeviceCreationParameters (see README).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class GraphicsDeviceCreationParameters
    {
        internal GraphicsDeviceCreationParameters(GraphicsAdapter adapter, DeviceType deviceType, IntPtr focusWindowHandle)
        {
            Adapter = adapter;
            DeviceType = deviceType;
            FocusWindowHandle = focusWindowHandle;
        }

        public GraphicsAdapter Adapter { get; private set; }
        public DeviceType DeviceType { get; private set; }
        public IntPtr FocusWindowHandle { get; private set; }
    }
}
