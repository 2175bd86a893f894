/*
 * Wraps the XNA content manager so assets load from a Content folder beside the executing
 * assembly, using an existing graphics device. The constructor exposes that device through a small
 * service provider that holds an IGraphicsDeviceService for loaders needing it. After Dispose the
 * inner manager is null, and Load throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MelnoNo.BasicRuntime.Exceptions;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace MelnoNo.BasicRuntime.Content
{
	public class ContentManager : IDisposable
	{
		internal ContentManager(GraphicsDevice dxDevice)
		{
			string executingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			ContentManager.ServiceContainer services = new ContentManager.ServiceContainer();
			services.AddService<IGraphicsDeviceService>(new ContentManager.GraphicsDeviceService(dxDevice));
			// The root is joined with a backslash, and asset names given to Load are relative to
			// it.
			this._contentManager = new Microsoft.Xna.Framework.Content.ContentManager(services, executingPath + "\\Content");
		}

        internal T Load<T>(string strResource)
		{
			if (this._contentManager == null)
			{
				throw new RuntimeException("ContentManager not initialized");
			}
			return this._contentManager.Load<T>(strResource);
		}
		public void Dispose()
		{
			if (this._contentManager != null)
			{
				this._contentManager.Dispose();
				this._contentManager = null;
			}
		}
		private class ServiceContainer : IServiceProvider
		{
			public void AddService<T>(T service)
			{
				// Entries are keyed by the generic type argument, not the runtime type, and adding
				// the same type twice throws.
				this._dicServices.Add(typeof(T), service);
			}
			public object GetService(Type serviceType)
			{
				object result;
                // Unregistered types yield null instead of throwing.
                this._dicServices.TryGetValue(serviceType, out result);
				return result;
			}
			private readonly Dictionary<Type, object> _dicServices = new Dictionary<Type, object>();
		}
		private class GraphicsDeviceService : IGraphicsDeviceService
		{
			public event EventHandler DeviceCreated;
			public event EventHandler DeviceDisposing;
			public event EventHandler DeviceReset;
			public event EventHandler DeviceResetting;
			public GraphicsDeviceService(GraphicsDevice dxDevice)
			{
				this._dxDevice = dxDevice;
			}
			public GraphicsDevice GraphicsDevice
			{
				get
				{
					return this._dxDevice;
				}
			}
			private readonly GraphicsDevice _dxDevice;
		}
		private Microsoft.Xna.Framework.Content.ContentManager _contentManager;
    }
}
