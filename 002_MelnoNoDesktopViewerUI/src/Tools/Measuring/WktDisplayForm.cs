using System.Collections.Generic;
using System.Runtime.InteropServices;
using MelnoNo.BasicRuntime.Services;
using Location = Shared.Classes.Location;

namespace MelnoNo.DesktopViewer.UI.Tools.Measuring
{
    /// <summary>
    /// Shows a measurement's nodes as well-known text, to be copied: the browser control's dialog.
    /// </summary>
    [ComVisible(false)]
    internal class WktDisplayForm : WebViewer.UI.Tools.Measuring.WktDisplayForm
    {
        public WktDisplayForm(IList<Location> listNodes, MeasuringService.MeasuringMode mode)
            : base(listNodes, mode)
        {
        }
    }
}
