/*
 * Declares what a host supplies for panorama browsing: zoom and image trackbars, previous/next
 * buttons, a render checkbox, index and name fields, modifier-key state, and callbacks for
 * entering, leaving or flying to a panorama.
 */
using WeifenLuo.WinFormsUI.Docking;
using System.Windows.Forms;
namespace MelnoNo.DesktopViewer.UI.Tools.Panorama
{
	interface IPanoramaButtonProvider
	{
		Control InvokeControl { get; }

		TrackBar TrackZoom { get; }
		TrackBar TrackGamma { get; }
		TrackBar TrackBrightness { get; }
		TrackBar TrackContrast { get; }



		Button NextPanoramaButton { get; }
		Button PreviousPanoramaButton { get; }

		CheckBox RenderPanoramaCheckBox { get; }

		TextBox PanoramaIndexBox { get; }

		Label PanoramaIndexLabel { get; }
		Label PanoramaNameLabel { get; }

		bool IsControlPressed { get; }
		bool IsShiftPressed { get; }
		/// <summary>
		/// These are callbacks the implementer receives; the interface itself sets no order among
		/// them.
		/// </summary>
		void OnFlyingToPano();
		void OnPanoramaModeEntered();
		void OnPanoramaModeLeft();
		void UpdateUI();
	}
}
