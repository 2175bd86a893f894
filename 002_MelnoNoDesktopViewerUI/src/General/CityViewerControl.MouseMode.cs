/*
 * Lists the mouse drag modes the city viewer control distinguishes.
 */
using System.Windows.Forms;
using MelnoNo.WebViewer;

namespace MelnoNo.DesktopViewer.UI.General
{
	public partial class CityViewerControl : UserControl, ICityViewerControl
	{
		protected enum MouseMode
		{
			None,
			Moving,
			Rotating,
			RiseFall
		}
	}
}
