// Stand-in for XNA Framework 3.1's GraphicsDeviceCreationParameters (see README).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class GraphicsDeviceCreationParameters
    {
        internal GraphicsDeviceCreationParameters(GraphicsAdapter adapter, DeviceType deviceType)
        {
            Adapter = adapter;
            DeviceType = deviceType;
        }

        public GraphicsAdapter Adapter { get; private set; }
        public DeviceType DeviceType { get; private set; }
    }
}
