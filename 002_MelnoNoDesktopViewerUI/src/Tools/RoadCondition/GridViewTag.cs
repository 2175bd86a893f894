/*
 * Pairs a street part with an overlay in two settable properties, with no logic or checks of its
 * own.
 */
using MelnoNo.BasicRuntime.Overlays;
using Shared.UI.Forms;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
	/// <summary>
	/// Tag used in DataGridView
	/// </summary>
	[ComVisible(false)]
	internal class GridViewTag
	{
		public StreetPart StreetPart
		{
			get; set;
		}

		public Overlay Overlay
		{
			get; set;
		}
	}
}
