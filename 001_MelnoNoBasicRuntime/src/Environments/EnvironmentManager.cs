/*
 * Builds the list of available environments for a graphics device, keeps one of them loaded as
 * current, and forwards device loss and reset to it. Atmosphere is added only when the device
 * reports pixel and vertex shader 3.0, and Clouds is added after it. An environment whose
 * constructor throws is logged and left out, and an empty list raises RuntimeException. The first
 * entry becomes current and is loaded at once.
 */
using System;
using System.Collections.Generic;
using MelnoNo.BasicRuntime.Content;
using MelnoNo.BasicRuntime.Environments.Atmosphere;
using MelnoNo.BasicRuntime.Environments.Clouds;
using MelnoNo.BasicRuntime.Exceptions;
using MelnoNo.BasicRuntime.Properties;
using Microsoft.Xna.Framework.Graphics;
using log4net;

namespace MelnoNo.BasicRuntime.Environments
{
	public class EnvironmentManager
	{
		#region Fields

		private Environment _evCurrent;
		private bool _environmentVisible;

		#endregion
		#region Properties

		public bool EnvironmentVisible
		{
			get { return _environmentVisible; }
			set { _environmentVisible = value; }
		}
		public IList<Environment> Environments { get; protected set; }
		public Environment CurrentEnvironment
		{
			get { return _evCurrent; }
			set
			{
				// Assigning the current environment again does nothing. Otherwise, under the lock,
				// the old one is closed (failures are only logged) and the new one is loaded. An
				// exception from Load propagates with the new environment already current.
				if (_evCurrent == value)
					return;

				lock (this)
				{
					try
					{
						if (_evCurrent != null)
						{
							_evCurrent.Close();
							_evCurrent = null;
						}
					}
					catch (Exception e)
					{
						LogManager.GetLogger(GetType()).Warn(null, e);
					}

					_evCurrent = value;

					if (_evCurrent != null)
						_evCurrent.Load();
				}
			}
		}

		#endregion
		#region Constructors

		internal EnvironmentManager(GraphicsDevice dxDevice, ContentManager contentManager)
		{
			List<Environment> ev = new List<Environment>();

			if (dxDevice.GraphicsDeviceCapabilities.MaxPixelShaderProfile >= ShaderProfile.PS_3_0 &&
				dxDevice.GraphicsDeviceCapabilities.MaxVertexShaderProfile >= ShaderProfile.VS_3_0)
			{
				try
				{
					ev.Add(new MelnoNo.BasicRuntime.Environments.Atmosphere.Atmosphere(this, dxDevice, contentManager));
				}
				catch (Exception e)
				{
					LogManager.GetLogger(GetType()).Warn(null, e);
				}
			}

			try
			{
				ev.Add(new MelnoNo.BasicRuntime.Environments.Clouds.Clouds(this, dxDevice, contentManager));
			}
			catch (Exception e)
			{
				LogManager.GetLogger(GetType()).Warn(null, e);
			}

			this.Environments = ev.AsReadOnly();
			if (this.Environments.Count == 0)
				throw new RuntimeException(Resources.strNoBackgrounds);

			CurrentEnvironment = this.Environments[0];
			EnvironmentVisible = true;
		}

		#endregion
		#region Public Methods

		internal virtual void OnLostDevice()
		{
			if (_evCurrent != null)
				_evCurrent.OnLostDevice();
		}
		internal virtual void OnResetDevice()
		{
			if (_evCurrent != null)
				_evCurrent.OnResetDevice();
		}

		internal void Dispose()
		{
			lock (this)
			{
				if (this.Environments != null)
				{
					// Closes every environment, not only the current one. Afterwards Environments
					// is null, so a second call does nothing.
					foreach (Environment environment in this.Environments)
						environment.Close();

					this.Environments = null;
				}
			}
		}

		#endregion
	}
}
