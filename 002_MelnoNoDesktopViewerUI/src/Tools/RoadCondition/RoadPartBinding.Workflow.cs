using System.Runtime.InteropServices;
using MelnoNo.BasicRuntime.Domain;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    /// <summary>
    /// Helps in knowing what has been done of a Part or not
    /// </summary>
    [ComVisible(false)]
    public enum StreetPartWorkingStatus
    {
        /// <summary>
        /// Work on the part has not started yet.
        /// </summary>
        TODO,
        DONE,
        /// <summary>
        /// The two MARKED values keep internal and external marks apart.
        /// </summary>
        MARKED_intern,
        MARKED_extern,
        /// <summary>
        /// No status given yet: the same as TODO.
        /// </summary>
        NONE = TODO

    }
    /// <summary>
    /// Form that is handed the street part it works on.
    /// </summary>
    internal interface IWizardForm
	{
		void SetPart(StreetPartBinding part);
	}
}
