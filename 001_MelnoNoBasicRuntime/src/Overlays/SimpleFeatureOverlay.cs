/*
 * Point, line and polygon feature overlays that keep a fixed Style, set at construction, and a
 * RenderStyle that can be narrowed at run time to hide parts of that style. Setting RenderStyle
 * keeps only the point, line and face flags the new value shares with Style. When the result
 * changes, the bounding box is invalidated and a visibility change is raised. RenderThisPart runs
 * the base checks and then filters each geometry part by its definition-part kind against
 * RenderStyle. The three concrete subclasses differ only in the type they build in
 * CreateNewInstance.
 */
using System;

using SlimMath;
using MelnoNo.BasicRuntime.Geometry;
using Shared.Classes;
using CityViewer.XML.Types;
using MelnoNo.BasicRuntime.CCF;
using Microsoft.Xna.Framework;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Vector3 = SlimMath.Vector3;

namespace MelnoNo.BasicRuntime.Overlays
{
	public abstract class SimpleFeatureOverlay : Overlay
	{
		/// <summary>
		/// Corresponds to the XML tag SimpleFeatureStyle
		/// </summary>
		public SimpleFeatureStyle Style { get; private set; }

		/// <summary>
		/// Holds the subset of Style currently drawn; it starts equal to Style and changes only
		/// through SetNewStype.
		/// </summary>
		private SimpleFeatureStyle _renderStyle;
		public SimpleFeatureStyle RenderStyle { 
			get {
				return _renderStyle;
			}
			set {
				// The value is not stored as given: SetNewStype keeps only the point, line and
				// face flags it shares with Style.
				SetNewStype(value);
			}
		}

		internal SimpleFeatureOverlay(SimpleFeatureStyle style, string strName, IOverlayGridManager overlayManager, FeatureOverlayPrototype prototype, EventHandler evDisposed, OverlayKind kind)
			: base(strName, overlayManager, prototype, evDisposed, kind)
		{
			// A style of None is rejected with an ArgumentException; any other value becomes both
			// the fixed Style and the initial RenderStyle.
			if (style == SimpleFeatureStyle.None)
			{
				throw new ArgumentException("SimpleFeatureStyle");
			}
			this.Style = style;
			this._renderStyle = style;
		}

		internal SimpleFeatureOverlay(
			SimpleFeatureStyle style, 
			string strName, IOverlayGridManager overlayManager, FeatureOverlayPrototype prototype,
			EventHandler evDisposed, OverlayKind kind, int iVariant, 
			Location position, Vector3 orientation, Vector3 scaling,
			bool ignoreBalancePoint, Matrix world)
			: base(strName, overlayManager, prototype, evDisposed, kind, iVariant, position, orientation, scaling,
				ignoreBalancePoint, world)
		{
			// Same check and initialisation as the shorter constructor.
			if (style == SimpleFeatureStyle.None)
			{
				throw new ArgumentException("SimpleFeatureStyle");
			}
			this.Style = style;
			this._renderStyle = style;
		}

		#region feature overlay support
		/// <summary>
		/// Each concrete subclass builds its own type here and passes its own Style, so the new
		/// instance has the same substyles.
		/// </summary>
		internal abstract override Overlay CreateNewInstance(string strName, IOverlayGridManager overlayManager, OverlayPrototype prototype, EventHandler evDisposed, OverlayKind kind);

		protected internal override void CloneValuesFromOtherOverlay(Overlay ov)
		{
			base.CloneValuesFromOtherOverlay(ov);

			// If the source is not a SimpleFeatureOverlay, only the base values are copied.
			var fovl = ov as SimpleFeatureOverlay;
			if (fovl != null)
			{
				// Assigning through the setter intersects the source's render style with this
				// overlay's Style. For example, a source showing Line|Face copied onto a Line-only
				// overlay gives Line.
				this.RenderStyle = fovl.RenderStyle;
			}
		}
		/// <summary>
		/// Private function to assign a new RenderStyle. 
		/// </summary>
		/// <param name="value">The styles of this overlay change but substyles can't be switched.</param>
		private void SetNewStype(SimpleFeatureStyle value)
		{
			// Starts empty and collects each flag set in both value and Style. For example, Style
			// Line|Face with value Face|Point yields Face. Flags in value other than the three
			// feature kinds are dropped.
			SimpleFeatureStyle oldStyle = SimpleFeatureStyle.None;

			// painters could still decide to switch between lines and linefaces: check against
			// possible substyle changes
			// fill oldStyle bitset depending on allowed substyle changeover
			if ((value & SimpleFeatureStyle.SimpleFeaturePoint) != 0 &&
				(this.Style & SimpleFeatureStyle.SimpleFeaturePoint) != 0)
			{
				oldStyle |= SimpleFeatureStyle.SimpleFeaturePoint;
			}
			if ((value & SimpleFeatureStyle.SimpleFeatureLine) != 0 &&
				(this.Style & SimpleFeatureStyle.SimpleFeatureLine) != 0)
			{
				oldStyle |= SimpleFeatureStyle.SimpleFeatureLine;
			}
			if ((value & SimpleFeatureStyle.SimpleFeatureFace) != 0 &&
				(this.Style & SimpleFeatureStyle.SimpleFeatureFace) != 0)
			{
				oldStyle |= SimpleFeatureStyle.SimpleFeatureFace;
			}

			// finally compare values
			if (_renderStyle != oldStyle)
			{
				// The set of drawn parts has changed, so the cached bounding box is recomputed and
				// listeners are told about the visibility change. An unchanged result skips both
				// steps.
				this._btBoundingBox.MarkInvalid();
				this._renderStyle = oldStyle;
				this.FireVisibleChanged();
			}
		}
		#endregion

		#region main renderer
		/// <summary>
		/// Same as in Overlay, but honors renderstyle render flags
		/// </summary>
		/// <param name="p">currently examined geometry part</param>
		/// <param name="ov">overlay owner of the part</param>
		/// <param name="fCameraDistance">distance between camera and overlay center, needed for distance tests</param>
		/// <param name="bDoDistanceTest">test additionally</param>
		/// <returns>true if this part should be rendered, else false</returns>
		internal override bool RenderThisPart(OverlayGeometryPart p, bool bDoDistanceTest, float fCameraDistance, Overlay ov)
		{
			// Base visibility and distance checks come first, so the style filter can only hide
			// more parts and never shows a part the base rejects.
			if (!base.RenderThisPart(p, bDoDistanceTest, fCameraDistance,ov))
			{
				return false;
			}
			// When nothing is hidden, every part passes without its kind being inspected.
			if (_renderStyle == this.Style)
			{
				return true;
			}

			switch (p.Index.value2) // styles are stored in value2 of the Index pair
			{
				// Base-point parts are shown only while the point flag remains in RenderStyle.
				case ((int)enumDefinitionPart.Basepoints) :
					if ((_renderStyle & SimpleFeatureStyle.SimpleFeaturePoint) == 0)
					{
						return false;
					}
					break;
				// Main geometry is drawn as lines or as faces depending on what the overlay was
				// built as, so the flag tested comes from Style rather than from the part.
				case ((int)enumDefinitionPart.Geometry) :
					{
						if ((this.Style & SimpleFeatureStyle.SimpleFeatureLine) != 0)
						{
							if ((_renderStyle & SimpleFeatureStyle.SimpleFeatureLine) == 0)
							{
								return false;
							}
						}
						else
						{
							// can only be face because we already checked with &
							if ((_renderStyle & SimpleFeatureStyle.SimpleFeatureFace) == 0)
							{
								return false;
							}
						}
						break;
					}
				// Interior parts belong to faces and are hidden once the face flag is removed.
				case ((int)enumDefinitionPart.Interior):
					if ((_renderStyle & SimpleFeatureStyle.SimpleFeatureFace) == 0)
					{
						return false;
					}
					break;
			}
			// Part kinds not listed in the switch are never hidden by the style.
			return true;
		}
		#endregion
	}

	/// <summary>
	/// PointOverlay
	/// </summary>
	public class PointFeatureOverlay : SimpleFeatureOverlay
	{
		internal PointFeatureOverlay(SimpleFeatureStyle style, string strName, IOverlayGridManager overlayManager, FeatureOverlayPrototype prototype, EventHandler evDisposed, OverlayKind kind)
			: base(style, strName, overlayManager, prototype, evDisposed, kind)
		{
		}

		internal PointFeatureOverlay(
			SimpleFeatureStyle style, 
			string strName, IOverlayGridManager overlayManager, FeatureOverlayPrototype prototype,
			EventHandler evDisposed, OverlayKind kind, int iVariant,
			Location position, Vector3 orientation, Vector3 scaling,
			bool ignoreBalancePoint, Matrix world)
			: base(style, strName, overlayManager, prototype, evDisposed, kind, iVariant, position, orientation, scaling,
				ignoreBalancePoint, world)
		{
		}
		#region overlay support
		internal override Overlay CreateNewInstance(string strName, IOverlayGridManager overlayManager, OverlayPrototype prototype, EventHandler evDisposed, OverlayKind kind)
		{
			// The prototype cast throws InvalidCastException if the prototype is not a
			// FeatureOverlayPrototype. The copy starts with RenderStyle equal to this overlay's
			// Style.
			return new PointFeatureOverlay(
				this.Style, strName, overlayManager, (FeatureOverlayPrototype) prototype,
				evDisposed, kind);
		}
		#endregion
	}

	/// <summary>
	/// LineOverlay
	/// </summary>
	public class LineFeatureOverlay : SimpleFeatureOverlay
	{
		internal LineFeatureOverlay(SimpleFeatureStyle style, string strName, IOverlayGridManager overlayManager, FeatureOverlayPrototype prototype, EventHandler evDisposed, OverlayKind kind)
			: base(style, strName, overlayManager, prototype, evDisposed, kind)
		{
		}

		internal LineFeatureOverlay(
			SimpleFeatureStyle style, 
			string strName, IOverlayGridManager overlayManager, FeatureOverlayPrototype prototype,
			EventHandler evDisposed, OverlayKind kind, int iVariant,
			Location position, Vector3 orientation, Vector3 scaling,
			bool ignoreBalancePoint, Matrix world)
			: base(style, strName, overlayManager, prototype, evDisposed, kind, iVariant, position, orientation, scaling,
				ignoreBalancePoint, world)
		{
		}
		#region overlay support
		internal override Overlay CreateNewInstance(string strName, IOverlayGridManager overlayManager, OverlayPrototype prototype, EventHandler evDisposed, OverlayKind kind)
		{
			// Works like PointFeatureOverlay's version, but builds a LineFeatureOverlay with the
			// same cast.
			return new LineFeatureOverlay(
				this.Style, strName, overlayManager, (FeatureOverlayPrototype) prototype, 
				evDisposed, kind);
		}
		#endregion
	}

	/// <summary>
	/// PolygonalOverlay
	/// </summary>
	public class PolygonalFeatureOverlay : SimpleFeatureOverlay
	{
		internal PolygonalFeatureOverlay(SimpleFeatureStyle style, string strName, IOverlayGridManager overlayManager, FeatureOverlayPrototype prototype, EventHandler evDisposed, OverlayKind kind)
			: base(style, strName, overlayManager, prototype, evDisposed, kind)
		{
		}

		internal PolygonalFeatureOverlay(
			SimpleFeatureStyle style, 
			string strName, IOverlayGridManager overlayManager, FeatureOverlayPrototype prototype,
			EventHandler evDisposed, OverlayKind kind, int iVariant,
			Location position, Vector3 orientation, Vector3 scaling,
			bool ignoreBalancePoint, Matrix world)
			: base(style, strName, overlayManager, prototype, evDisposed, kind, iVariant, position, orientation, scaling,
				ignoreBalancePoint, world)
		{
		}
		#region overlay support
		internal override Overlay CreateNewInstance(string strName, IOverlayGridManager overlayManager, OverlayPrototype prototype, EventHandler evDisposed, OverlayKind kind)
		{
			// Works like PointFeatureOverlay's version, but builds a PolygonalFeatureOverlay with
			// the same cast.
			return new PolygonalFeatureOverlay(
				this.Style, strName, overlayManager, (FeatureOverlayPrototype)prototype, 
				evDisposed, kind);
		}
		#endregion
	}
}
