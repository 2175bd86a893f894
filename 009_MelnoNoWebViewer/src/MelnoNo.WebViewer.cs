/*
 * Moves the viewer camera to geographic positions or targets given as numbers or invariant-culture
 * strings, and reports the camera's position, direction, target and height above ground. Public
 * entry points first marshal onto the UI thread with Invoke or InvokeMethod, parse any strings,
 * and then call private workers. A negative Z is resolved through GetLevelAboveMeanSea; when the
 * model height is not known yet, that call is handed a retry delegate that OnModelHeightKnown
 * later invokes, which reruns the navigation. After the camera is placed,
 * TryNavigateToTargetObject tries to focus a building found by a downward collision test, and it
 * can register a callback to try again once collision data is loaded. Each move is either applied
 * directly and rendered, or passed to _svcFlight when a flight service exists.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Services;

using CityViewer.XML.Settings;
using CityViewer.XML.Types;

using log4net;

using Shared.CCF3;
using Shared.Classes;
using Shared.FeedbackClient;
using Shared.ProxyClient.XML;
using Shared.UI.Forms;
using Shared.UpdateClient;

using SlimMath;

using WebViewer;

namespace MelnoNo.WebViewer
{
	public partial class WebViewerControl : UserControl, IWebViewerNETEvents
	{
		#region Public methods

		/// <summary>
		/// Worker for target navigation. bRek is true when the call comes from a height-known
		/// retry; it is only passed on to the final TryNavigateToTargetObject so that call
		/// registers a collision-loaded retry.
		/// </summary>
		private void NavigateToCameraTarget_(double decTargetX, double decTargetY, double decTargetZ, bool bRek)
		{
			if (null != _runtime && _runtime.IsModelLoaded)
			{
				Location locTargetCoords = new Location(new GeoVector3(decTargetX, decTargetY, decTargetZ));
				bool bNeedsRecall = false;

				if (decTargetZ < 0) // ellipsoid level --> need model level
				{
					// Returns the height now if it is known. The MethodInvoker travels as the tag
					// and is later run by OnModelHeightKnown, which re-enters this method with
					// bRek set to true.
					float decModelHeight = _runtime.Model.GetLevelAboveMeanSea(new Location(locTargetCoords), this.OnModelHeightKnown, new MethodInvoker(() =>
					{
						this.NavigateToCameraTarget_(decTargetX, decTargetY, decTargetZ, true);
					}));

					// A result of 0 is taken to mean the height is not available yet; in that case
					// the target keeps the camera's current Z.
					if (Math.Abs(decModelHeight - 0) > float.Epsilon)
					{
						// A negative Z acts as an offset above model level: with Z = -5 and a
						// model height of 120, zShift = 120 - (-5) = 125.
						decimal zShift = (decimal)decModelHeight - locTargetCoords.Geo.Z;
						locTargetCoords = new Location(new GeoVector3((decimal)decTargetX, (decimal)decTargetY, zShift));
						bNeedsRecall = true;
					}
					else
					{
						locTargetCoords = new Location(locTargetCoords.Geo.X, locTargetCoords.Geo.Y, _runtime.Camera.Position.Geo.Z);
					}
				}

				// If a building under the target can already be focused, that replaces the generic
				// look-at placement below.
				if (TryNavigateToTargetObject(locTargetCoords, false))
					return;

				Location locFrom = _runtime.Camera.Position;
				GeoVector3 decRel = (GeoVector3)(locTargetCoords - locFrom.Geo);

				// Converts the geo delta to model axes: X is negated, geo Z becomes model Y and
				// geo Y becomes model Z. For example, a delta of (1, 2, 3) becomes (-1, 3, 2). The
				// direction getters undo this mapping.
				Vector3 xyzDir = new Vector3(-Convert.ToSingle(decRel.X), Convert.ToSingle(decRel.Z), Convert.ToSingle(decRel.Y));
				// Normalizing keeps the back-off on the following lines at exactly 10 model units.
				xyzDir.Normalize();

				if (ViewerSettings.GetInstance().OrientateNorthAfterNavigation)
				{
					// Model +Z is what GetCameraDirectionY reports as geo Y, so the camera faces
					// geo +Y.
					xyzDir = new Vector3(0, 0, 1);
				}

				// Places the camera 10 units behind the target along the view direction.
				// GetCameraTarget* uses the same factor of 10 to recover a target point.
				Location locCameraPosition = new Location(locTargetCoords.Model - 10 * xyzDir);

				if (null == _svcFlight)
				{
					_runtime.Camera.Position = locCameraPosition;
					_runtime.Camera.Direction = xyzDir;
					_runtime.Render();
				}
				else
				{
					_svcFlight.NavigateTo(locCameraPosition, xyzDir);
				}

				// Second attempt to focus a building. A retry is registered only on a recall or
				// after the height was resolved, so the focus can happen once collision data
				// arrives.
				TryNavigateToTargetObject(locTargetCoords, bRek || bNeedsRecall);
			}
		}

		/// <summary>
		/// Marshals to the UI thread only while a model is loaded. Strings are parsed with the
		/// invariant culture, so "12.5" parses the same way in every locale. Parse errors are
		/// logged and also shown in a dialog.
		/// </summary>
		public void NavigateToCameraTargetString(string targetX, string targetY, string targetZ)
		{
			if (null != _runtime && _runtime.IsModelLoaded)
			{
				if (InvokeRequired)
				{
					InvokeMethod(new MethodInvoker(() =>
					{
						NavigateToCameraTargetString(targetX, targetY, targetZ);
					}), null);
					return;
				}

				try
				{
					double decTargetX = Convert.ToDouble(targetX, CultureInfo.InvariantCulture);
					double decTargetY = Convert.ToDouble(targetY, CultureInfo.InvariantCulture);
					double decTargetZ = Convert.ToDouble(targetZ, CultureInfo.InvariantCulture);

					NavigateToCameraTarget(decTargetX, decTargetY, decTargetZ);
				}
				catch (Exception exc)
				{
					LogManager.GetLogger(this.GetType()).Error(exc.Message, exc);
					TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, exc, true);

				}
			}
		}

		/// <summary>
		/// Changes only the camera position and keeps its direction. Unlike the other entry points
		/// it marshals with a synchronous Invoke.
		/// </summary>
		public void NavigateToCameraPosition(double decX, double decY, double decZ)
		{
			if (null != _runtime && _runtime.IsModelLoaded)
			{
				if (InvokeRequired)
				{
					Invoke(new MethodInvoker(() =>
					{
						NavigateToCameraPosition(decX, decY, decZ);
					}));
					return;
				}

				try
				{
					Location geoCam = new Location(new GeoVector3(decX, decY, decZ));
					if (geoCam.Geo.Z < 0) // ellipsoid level --> need model level
					{
						float decModelHeight = _runtime.Model.GetLevelAboveMeanSea(geoCam, this.OnModelHeightKnown, new MethodInvoker(() =>
						{
							this.NavigateToCameraPosition(decX, decY, decZ);
						}));
						// On a known height, Z becomes height minus the negative input, so an
						// input of -2 over ground at 40 gives 42.
						if (Math.Abs(decModelHeight - 0) > float.Epsilon) // 0 says: preferred data not available yet
						{
							decimal zShift = (decimal)decModelHeight - geoCam.Geo.Z;
							geoCam = new Location(geoCam.Geo.X, geoCam.Geo.Y, zShift);
						}
						else // NO object could be found 
						{
							geoCam = new Location(geoCam.Geo.X, geoCam.Geo.Y, _runtime.Camera.Position.Geo.Z);
						}
					}

					if (null == _svcFlight)
					{
						_runtime.Camera.Position = geoCam;
						_runtime.Render();
					}
					else
					{
						// Passes no direction, so the flight service is given only a position.
						_svcFlight.NavigateTo(geoCam, null, true);
					}
				}
				catch (Exception exc)
				{
					LogManager.GetLogger(this.GetType()).Error(exc.Message, exc);
				}
			}
		}

		/// <summary>
		/// The tag must be a parameterless delegate, such as the MethodInvokers passed by the
		/// navigation methods. Invoking it reruns the original call now that the height is known.
		/// </summary>
		private void OnModelHeightKnown(Object sender, BlockIdx value1, Object tag)
		{
			Delegate delRetry = (Delegate)tag;
			delRetry.DynamicInvoke(null);
		}

		/// <summary>
		/// Height callback for a camera and target pair carried as a Pair&lt;Location&gt; tag; any
		/// other tag is ignored. It passes itself and the same tag again, so each still-unknown
		/// height triggers another callback.
		/// </summary>
		private void OnModelHeightKnown3(Object sender, BlockIdx value1, Object tag)
		{
			try
			{
				Pair<Location> locPair = tag as Pair<Location>;
				if (null == locPair)
					return;
				Location geoCam = locPair.value1;
				Location geoTrgt = locPair.value2;

				if (geoCam.Geo.Z < 0) // ellipsois level --> need model level
				{
					float decModelHeight = _runtime.Model.GetLevelAboveMeanSea(geoCam, this.OnModelHeightKnown3, tag);
					if (Math.Abs(decModelHeight - 0) > float.Epsilon)
					{
						decimal zShift = (decimal)decModelHeight - geoCam.Geo.Z;
						geoCam = new Location(geoCam.Geo.X, geoCam.Geo.Y, zShift);
					}
				}
				if (geoTrgt.Geo.Z < 0) // ellipsois level --> need model level
				{
					float decModelHeight = _runtime.Model.GetLevelAboveMeanSea(geoTrgt, this.OnModelHeightKnown3, tag);
					if (Math.Abs(decModelHeight - 0) > float.Epsilon)
					{
						decimal zShift = (decimal)decModelHeight - geoTrgt.Geo.Z;
						geoTrgt = new Location(geoTrgt.Geo.X, geoTrgt.Geo.Y, zShift);
					}
				}

				// The camera only moves when both resolved heights are positive; otherwise the
				// call does nothing. The direction here is a plain model-space difference, so no
				// axis swap is needed.
				if (geoCam.Geo.Z > 0)
				{
					if (geoTrgt.Geo.Z > 0)
					{
						Vector3 xyzDir = geoTrgt.Model - geoCam.Model;
						if (null == _svcFlight)
						{
							_runtime.Camera.Position = geoCam;
							_runtime.Camera.Direction = xyzDir;
							_runtime.Render();
						}
						else
						{
							_svcFlight.NavigateTo(geoCam, xyzDir);
						}
					}
				}
			}
			catch (Exception exc)
			{
				LogManager.GetLogger(this.GetType()).Error(exc.Message, exc);
			}
		}

		/// <summary>
		/// String variant without a model-loaded check. Parse errors are only logged, with no
		/// dialog.
		/// </summary>
		public void NavigateToCameraPositionString(string strX, string strY, string strZ)
		{
			if (InvokeRequired)
			{
				InvokeMethod(new MethodInvoker(() =>
				{
					NavigateToCameraPositionString(strX, strY, strZ);
				}), null);
				return;
			}

			try
			{
				double decX = Convert.ToDouble(strX, CultureInfo.InvariantCulture);
				double decY = Convert.ToDouble(strY, CultureInfo.InvariantCulture);
				double decZ = Convert.ToDouble(strZ, CultureInfo.InvariantCulture);

				NavigateToCameraPosition(decX, decY, decZ);
			}
			catch (Exception exc)
			{
				LogManager.GetLogger(this.GetType()).Error(exc.Message, exc);
			}
		}

		/// <summary>
		/// Returns true only when a building was hit, its bounding box is known and focusing has
		/// been applied. If either service cannot be activated, it goes straight to the optional
		/// retry.
		/// </summary>
		private bool TryNavigateToTargetObject(Location locXYTargetCoords, bool bTryAgainLater)
		{
			GeometryService svcGeometry = Runtime.Model.ServiceManager.TryActivateService<GeometryService>();
			ObjectIdService svcObjectId = Runtime.Model.ServiceManager.TryActivateService<ObjectIdService>();

			if (null != svcGeometry && null != svcObjectId)
			{
				float decCollisionHeight;
				// The ray starts at the target's X/Y at the top of the model's bounding box and
				// points opposite to the camera's up vector, so it hits the topmost building below
				// that point.
				var objId = svcGeometry.CollisionBuilding(new Location(locXYTargetCoords.Geo.X, locXYTargetCoords.Geo.Y, _runtime.Model.BoundingBox.RightUpperBack.Geo.Z), -_runtime.Camera.Up, out decCollisionHeight);
				if (null != objId)
				{
					BasicRuntime.Geometry.BoundingBox3D bboxObj = svcObjectId.TryGetBoundingbox(objId);
					if (null != bboxObj)
					{
						if (null == _svcFlight)
						{
							Location locPosNew;
							Vector3 xyzDirNew;
							// Computes a camera position and direction that frame the building's
							// bounding box.
							_runtime.Camera.GetFocusBoxValues(bboxObj, out locPosNew, out xyzDirNew);

							_runtime.Camera.Position = locPosNew;
							_runtime.Camera.Direction = xyzDirNew;
							_runtime.Render();
						}
						else
						{
							_svcFlight.NavigateTo(bboxObj);
						}

						return true;
					}
				}
			}

			// Off the UI thread, the whole attempt is repeated on it with the same flag. On the UI
			// thread, a callback is registered for when collision data at this location is loaded.
			// That callback passes false, so it never registers another one. Its exceptions are
			// logged because it runs outside this call.
			if (bTryAgainLater)
			{
				if (InvokeRequired)
				{
					InvokeMethod(new MethodInvoker(() =>
					{
						TryNavigateToTargetObject(locXYTargetCoords, bTryAgainLater);
					}), null);
				}
				else
				{
					_runtime.Model.RegisterCollisionLoadedCallback(locXYTargetCoords,
					(Location loc) =>
					{
						try
						{
							this.TryNavigateToTargetObject(loc, false);
						}
						catch (Exception exc)
						{
							LogManager.GetLogger(this.GetType()).Error(exc.Message, exc);
						}
					});
				}
			}

			return false;
		}

		#endregion

		#region Implementation of IWebViewerAccess

		/// <summary>
		/// Interface entry point that always starts with bRek set to false, on the UI thread.
		/// </summary>
		public void NavigateToCameraPositionTarget(double posX, double posY, double posZ, double targetX, double targetY, double targetZ)
		{
			if (InvokeRequired)
			{
				InvokeMethod(new MethodInvoker(() =>
				{
					NavigateToCameraPositionTarget_(posX, posY, posZ, targetX, targetY, targetZ, false);
				}), null);
				return;
			}

			this.NavigateToCameraPositionTarget_(posX, posY, posZ, targetX, targetY, targetZ, false);
		}

		private void NavigateToCameraPositionTarget_(double posX, double posY, double posZ, double targetX, double targetY, double targetZ, bool bRek)
		{
			if (null != _runtime && _runtime.IsModelLoaded)
			{
				try
				{
					Location geoCam = new Location(new GeoVector3(posX, posY, posZ));
					Location geoTrgt = new Location(new GeoVector3(targetX, targetY, targetZ));
					// A single retry delegate serves both height lookups; each lookup that
					// completes later reruns the whole method with bRek set to true.
					MethodInvoker delRetry = new MethodInvoker(() =>
					{
						this.NavigateToCameraPositionTarget_(posX, posY, posZ, targetX, targetY, targetZ, true);
					});
					bool bNeedsRecall = false;

					if (geoCam.Geo.Z < 0) // ellipsois level --> need model level
					{
						HeightReturnQuality quality;
						float decModelHeight = _runtime.Model.GetLevelAboveMeanSea(geoCam, out quality, this.OnModelHeightKnown, delRetry);
						if (Math.Abs(decModelHeight - 0) > float.Epsilon) // 0 says: preferred data not available yet
						{
							decimal zShift = (decimal)decModelHeight - geoCam.Geo.Z;
							geoCam = new Location(geoCam.Geo.X, geoCam.Geo.Y, zShift);
							bNeedsRecall = true;
						}
						else // NO object could be found 
						{
							// With no known height, the camera keeps its current Z.
							geoCam = new Location(geoCam.Geo.X, geoCam.Geo.Y, _runtime.Camera.Position.Geo.Z);
						}
					}
					if (geoTrgt.Geo.Z < 0) // ellipsois level --> need model level
					{
						HeightReturnQuality quality;
						float decModelHeight = _runtime.Model.GetLevelAboveMeanSea(geoTrgt, out quality, this.OnModelHeightKnown, delRetry);
						if (Math.Abs(decModelHeight - 0) > float.Epsilon) // 0 says: preferred data not available yet
						{
							decimal zShift = (decimal)decModelHeight - geoTrgt.Geo.Z;
							geoTrgt = new Location(geoTrgt.Geo.X, geoTrgt.Geo.Y, zShift);
							bNeedsRecall = true;
						}
						else // NO object could be found 
						{
							// The target also falls back to the camera's current Z, not to a
							// height of its own.
							geoTrgt = new Location(geoTrgt.Geo.X, geoTrgt.Geo.Y, _runtime.Camera.Position.Geo.Z);
						}
					}

					if (TryNavigateToTargetObject(geoTrgt, false))
						return;

					// Same axis mapping as in NavigateToCameraTarget_, but not normalized. The
					// camera sits exactly at geoCam rather than 10 units back.
					GeoVector3 decRel = (GeoVector3)(geoTrgt - geoCam.Geo);
					Vector3 xyzDir = new Vector3(-Convert.ToSingle(decRel.X), Convert.ToSingle(decRel.Z), Convert.ToSingle(decRel.Y));

					if (null == _svcFlight)
					{
						_runtime.Camera.Position = geoCam;
						_runtime.Camera.Direction = xyzDir;
						_runtime.Render();
					}
					else
					{
						_svcFlight.NavigateTo(geoCam, xyzDir);
					}

					// Final focus attempt, which registers a retry after a recall or a resolved
					// height.
					TryNavigateToTargetObject(geoTrgt, bRek || bNeedsRecall);
				}
				catch (Exception exc)
				{
					LogManager.GetLogger(this.GetType()).Error(exc.Message, exc);
				}
			}
		}

		public void NavigateToCameraPositionTargetString(string posX, string posY, string posZ, string targetX, string targetY, string targetZ)
		{
			if (InvokeRequired)
			{
				InvokeMethod(new MethodInvoker(() =>
				{
					NavigateToCameraPositionTargetString(posX, posY, posZ, targetX, targetY, targetZ);
				}), null);
				return;
			}
			try
			{
				double posXD = Convert.ToDouble(posX, CultureInfo.InvariantCulture);
				double posYD = Convert.ToDouble(posY, CultureInfo.InvariantCulture);
				double posZD = Convert.ToDouble(posZ, CultureInfo.InvariantCulture);
				double targetXD = Convert.ToDouble(targetX, CultureInfo.InvariantCulture);
				double targetYD = Convert.ToDouble(targetY, CultureInfo.InvariantCulture);
				double targetZD = Convert.ToDouble(targetZ, CultureInfo.InvariantCulture);

				NavigateToCameraPositionTarget(posXD, posYD, posZD, targetXD, targetYD, targetZD);
			}
			catch (Exception exc)
			{
				LogManager.GetLogger(this.GetType()).Error(exc.Message, exc);
			}
		}

		/// <summary>
		/// Sets camera Z to ground height plus fHeight: ground at 35 with fHeight 2 gives Z = 37. A
		/// height of 0 means the ground is unknown; the position is then left alone and the retry
		/// delegate reruns this method later.
		/// </summary>
		public void SetCameraHeightAboveGround(float fHeight)
		{
			if (null != _runtime && _runtime.IsModelLoaded)
			{
				if (InvokeRequired)
				{
					InvokeMethod(new MethodInvoker(() =>
					{
						SetCameraHeightAboveGround(fHeight);
					}), null);
					return;
				}

				if (_runtime.IsModelLoaded)
				{
					// Flight mode needs to be set to RestrictCameraToModelTop
					if (_runtime.Camera.Mode == CameraMode.Fly)
					{
						_runtime.Camera.Mode = CameraMode.RestrictCameraToModelTop;
					}
					float fModelHeight = _runtime.Model.GetLevelAboveMeanSea(_runtime.Camera.Position,
							this.OnModelHeightKnown, new MethodInvoker(() =>
							{
								SetCameraHeightAboveGround(fHeight);
							})
						);
					if (fModelHeight != 0) // height == 0 --> no Surface correctly
					{
						Location geoCamera = new Location(new GeoVector3(_runtime.Camera.Position.Geo.X, _runtime.Camera.Position.Geo.Y,
										(decimal)(fModelHeight + fHeight)));
						_runtime.Camera.Position = geoCamera;
						_runtime.Render();
					}
				}
			}
		}

		/// <summary>
		/// Returns geo X, or 0.0 when no model is loaded, which looks the same as a real coordinate
		/// of 0. The Y and Z getters below follow the same pattern.
		/// </summary>
		public double GetCameraPositionX()
		{
			if (null != _runtime && _runtime.IsModelLoaded)
			{
				if (InvokeRequired)
				{
					return (double)Invoke(new Func<double>(() =>
					{
						return GetCameraPositionX();
					}));
				}
				return (double)_runtime.Camera.Position.Geo.X;
			}
			return 0.0;
		}

		public double GetCameraPositionY()
		{
			if (null != _runtime && _runtime.IsModelLoaded)
			{
				if (InvokeRequired)
				{
					return (double)Invoke(new Func<double>(() =>
					{
						return GetCameraPositionY();
					}));
				}
				return (double)_runtime.Camera.Position.Geo.Y;
			}
			return 0.0;
		}

		public double GetCameraPositionZ()
		{
			if (null != _runtime && _runtime.IsModelLoaded)
			{
				if (InvokeRequired)
				{
					return (double)Invoke(new Func<double>(() =>
					{
						return GetCameraPositionZ();
					}));
				}
				return (double)_runtime.Camera.Position.Geo.Z;
			}
			return 0.0;
		}

		/// <summary>
		/// The direction getters invert the mapping used when navigating: geo X is the negated
		/// model X, geo Y is model Z and geo Z is model Y.
		/// </summary>
		public float GetCameraDirectionX()
		{
			if (null != _runtime && _runtime.IsModelLoaded)
			{
				if (InvokeRequired)
				{
					return (float)Invoke(new Func<float>(() =>
					{
						return GetCameraDirectionX();
					}));
				}

				// -x due to Opposit coordinate system
				return -_runtime.Camera.Direction.X;
			}
			return 0.0f;
		}

		public float GetCameraDirectionY()
		{
			if (null != _runtime && _runtime.IsModelLoaded)
			{
				if (InvokeRequired)
				{
					return (float)Invoke(new Func<float>(() =>
					{
						return GetCameraDirectionY();
					}));
				}

				return _runtime.Camera.Direction.Z;
			}
			return 0.0f;
		}

		public float GetCameraDirectionZ()
		{
			if (null != _runtime && _runtime.IsModelLoaded)
			{
				if (InvokeRequired)
				{
					return (float)Invoke(new Func<float>(() =>
					{
						return GetCameraDirectionZ();
					}));
				}

				return _runtime.Camera.Direction.Y;
			}
			return 0.0f;
		}


		public double GetCameraTargetX()
		{
			if (null != _runtime && _runtime.IsModelLoaded)
			{
				if (InvokeRequired)
				{
					return (double)Invoke(new Func<double>(() =>
					{
						return GetCameraTargetX();
					}));
				}
				// The target is the camera's model position plus 10 times the direction vector,
				// converted back to geo coordinates. This mirrors the 10-unit back-off in
				// NavigateToCameraTarget_.
				Location locTarget = new Location(_runtime.Camera.Position.Model + 10 * _runtime.Camera.Direction);
				return (double)locTarget.Geo.X;
			}
			return 0.0;
		}

		public double GetCameraTargetY()
		{
			if (null != _runtime && _runtime.IsModelLoaded)
			{
				if (InvokeRequired)
				{
					return (double)Invoke(new Func<double>(() =>
					{
						return GetCameraTargetY();
					}));
				}
				Location locTarget = new Location(_runtime.Camera.Position.Model + 10 * _runtime.Camera.Direction);
				return (double)locTarget.Geo.Y;
			}
			return 0.0;
		}

		public double GetCameraTargetZ()
		{
			if (null != _runtime && _runtime.IsModelLoaded)
			{
				if (InvokeRequired)
				{
					return (double)Invoke(new Func<double>(() =>
					{
						return GetCameraTargetZ();
					}));
				}

				Location locTarget = new Location(_runtime.Camera.Position.Model + 10 * _runtime.Camera.Direction);

				return (double)locTarget.Geo.Z;
			}
			return 0.0;
		}

		/// <summary>
		/// Returns 1 or 0 as an int rather than a bool. It neither marshals to the UI thread nor
		/// checks whether a model is loaded.
		/// </summary>
		public int IsCameraMoving()
		{
			if (null != _runtime && _runtime.IsMoving)
				return 1;
			return 0;
		}

		/// <summary>
		/// Passes no callback, so no retry is scheduled. Returns camera Z minus ground height (Z
		/// 150 over ground 120 gives 30), or 0 when the ground height is unknown.
		/// </summary>
		public double GetCameraHeightAboveGround()
		{
			if (null != _runtime && _runtime.IsModelLoaded)
			{
				if (InvokeRequired)
				{
					return (double)Invoke(new Func<double>(() =>
					{
						return GetCameraHeightAboveGround();
					}));
				}

				HeightReturnQuality quality;
				Location geoCamera = _runtime.Camera.Position;
				float fModelHeight = _runtime.Model.GetLevelAboveMeanSea(geoCamera, out quality, null, null);
				if (fModelHeight != 0)
				{
					return (float)geoCamera.Geo.Z - fModelHeight;
				}
				return fModelHeight;

			}
			return 0.0;
		}

		/// <summary>
		/// The bool is forwarded to _SetConfig as 1 or 0, under the name "SetBool".
		/// </summary>
		public void SetBool(int iConfigId, bool value)
		{
			this._SetConfig("SetBool", iConfigId, value ? 1 : 0, false);
		}

		public void SetInteger(int iConfigId, int value)
		{
			this._SetConfig("SetInteger", iConfigId, value, false);
		}

		#endregion

	}

}
