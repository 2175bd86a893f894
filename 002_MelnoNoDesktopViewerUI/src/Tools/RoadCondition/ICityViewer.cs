using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.WebViewer.UI.Tools;
using CityViewer.XML.Types;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using Shared.Interfaces.Delegates;
using WeifenLuo.WinFormsUI.Docking;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
	/// <summary>
	/// A more controlled CityViewer panel that only exposes the needed functinoality.
	/// </summary>
	/// <remarks>The ICityViewer interface was designed to feed the needs of plugins developed.</remarks>
	public interface ICityViewer
	{
		/// <summary>
		/// Will thrigger a Render() operation. 
		/// </summary>
		/// <remarks>Data should be prepared well in advance so that the Render Operation can happen without "freezing" the CityViewer.</remarks>
		void Render();

		/// <summary>
		/// Gets an Highlighting context for the given context string. If context already exist, the last one is returned, otherwise a new one is created.
		/// </summary>
		/// <param name="str">the context name, must not be null</param>
		/// <returns>
		/// an instance of the highlighting context, should not be null
		/// </returns>
		IHighlightingContext GetContext(string str);
		
		/// <summary>
		/// Retrieves the overaly at given raster point in the viewer.
		/// </summary>
		/// <param name="x">X coordinate.</param>
		/// <param name="y">Y coordinate.</param>
		/// <returns></returns>
		IOverlay GetOverlayAtPosition(int x, int y);

		/// <summary>
		/// Gets the City Viewer Render Control handle.
		/// Can be used to change cursor
		/// </summary>
		IntPtr RenderControlHandle { get; }

		/// <summary>
		/// Event triggered when the model is fully loaded in the viewer or when it has been changed
		/// </summary>
		event System.EventHandler<EventArgs<CityModel>> ModelLoaded;

		/// <summary>
		/// Event triggered when the model is closed or when another model is to be loaded.
		/// </summary>
		event System.EventHandler ModelClosed;

		/// <summary>
		/// Gets the CityViewer's Render control.
		/// </summary>
		/// <remarks>Could be used to add the viewer to your own form. And dynamically add more render control.</remarks>
		Control RenderControl { get; }

		/// <summary>
		/// Gets the City Viewer default location in the application.
		/// </summary>
		/// <value>The dock main panel.</value>
		DockPanel DockMainPanel { get; }

		/// <summary>
		/// Returns the object identity found at the given pair of coordinates.
		/// </summary>
		IObjectId GetObjectId(int i, int i1);
		/// <summary>
		/// Opens a batch of overlay position changes; each call must be matched by
		/// EndBulkPositionUpdate.
		/// </summary>
		void BeginBulkPositionUpdate();
		/// <summary>
		/// Closes the batch opened by BeginBulkPositionUpdate.
		/// </summary>
		void EndBulkPositionUpdate();
		/// <summary>
		/// Registers a tool for mouse events, together with the cursor to show while it is active.
		/// </summary>
		void RegisterToolListener(IToolMouseListener mouseListener, Cursor current);
		/// <summary>
		/// Registers a tool for keyboard events; no cursor is involved.
		/// </summary>
		void RegisterToolListener(IToolKeyboardListener keyboardListener);
		/// <summary>
		/// Builds one overlay per shape read from the shape file, using the delegate to supply
		/// attributes for each.
		/// </summary>
		IList<IOverlay> CreateMultipleFromShapeFile(string getShapePath, GetShapeAttributeDelegate getShapeOverlayAttribute);
		/// <summary>
		/// Moves the camera to the box and invokes the delegate once navigation stops.
		/// </summary>
		void NavigateTo(BoundingBox3D boxDestination, SimpleVoid delOnStopped);
		/// <summary>
		/// Writes the current view to the absolute path in the given format; the result reports
		/// whether the file was saved.
		/// </summary>
		bool SaveScreenshot(string absFileName, ImageFileFormat jpg);
		/// <summary>
		/// Docks the window into the viewer at the given dock state.
		/// </summary>
		void AddDockWindow(DockContent dock, DockState dockLeft);
	}

	/// <summary>
	/// The highlighting context indicates all overlay highlights an application might need. Think of it has an highlighting layer container of which you can add and remove highlights.
	/// </summary>
	public interface IHighlightingContext : IDisposable
	{
		/// <summary>
		/// Creates a new instance of an OverlayHighlight for the given overlay using the given color.
		/// </summary>
		/// <param name="ov">the oeverlay to highlight</param>
		/// <param name="color">the color to use for highlighting</param>
		/// <param name="alpha">the alpha transparency used for highlighting</param>
		/// <returns>
		/// an instance of IOverlayHighlight which can be used to paint the overlays. The overlayHighlight is added to the current context and you will have to call  IDisposable.Dispose() on the IOverlayHighlight in order to remove it from the context.
		/// </returns>
		IOverlayHighlight AddOverlay(IOverlay ov, System.Drawing.Color color, float alpha);

	}
	/// <summary>
	/// a generic interface of an overlay
	/// </summary>
	public interface IOverlay : IObjectId, IDisposable
	{
		/// <summary>
		/// Hides or shows the overlay without disposing it.
		/// </summary>
		bool Visible { get; set; }
		/// <summary>
		/// Free slot for caller data; the viewer does not interpret it.
		/// </summary>
		object Tag { get; set; }
		Location Position { get; set; }
		/// <summary>
		/// Style applied to the whole overlay, while part materials address single parts by index.
		/// </summary>
		SimpleFeatureStyle RenderStyle { get; set; }
		/// <summary>
		/// Bounds usable as a NavigateTo destination.
		/// </summary>
		BoundingBox3D BoundingBox { get; }
		/// <summary>
		/// Material of the part at the given index.
		/// </summary>
		IOverlayMaterial GetPartMaterial(int index);
		/// <summary>
		/// Replaces the material of the part at the given index.
		/// </summary>
		void SetPartMaterial(int index, IOverlayMaterial material);
	}
	/// <summary>
	/// an OverlayHighlight is used to paint overlays with specific colors
	/// </summary>
	public interface IOverlayHighlight : IDisposable
	{
		/// <summary>Gets the overlay of this instance</summary>
		/// <remarks>Even if IsDisposed==true, this is not set to null because of testing purpose.</remarks>
		IOverlay Overlay { get; }
		/// <summary>
		/// Gets or sets a value indicating whereas the given overlay should be displayed using this instance's material or no aggregation should be drawn at all on top of the overlay.
		/// </summary>
		/// <remarks>
		/// This property is mutable and can be changed at any time. If setting is the same as before, the call has no effect.
		/// </remarks>
		bool Visible { get; set; }
	}

/// <summary>
/// Lighting colours and transparency of one overlay part.
/// </summary>
public interface IOverlayMaterial
{
	/// <summary>
	/// Gets or sets the material´s transparency in percentage.
	/// </summary>
	float Alpha { get; set; }
	/// <summary>
	/// Colour of specular highlights.
	/// </summary>
	System.Drawing.Color SpecularColor { get; set; }
	System.Drawing.Color DiffuseColor { get; set; }
	System.Drawing.Color AmbientColor { get; set; }
	}
}
