// Stand-in for WeifenLuo DockPanelSuite (WeifenLuo.WinFormsUI.Docking): the served 3.1.1 cannot show a
// DockContent without a theme package that no registry serves. Called members only, on plain Windows Forms.
using System;

namespace WeifenLuo.WinFormsUI.Docking
{
    /// <summary>Where a content is shown. Unknown: never shown; Hidden: shown once, then hidden.</summary>
    public enum DockState
    {
        Unknown,
        Float,
        DockTopAutoHide,
        DockLeftAutoHide,
        DockBottomAutoHide,
        DockRightAutoHide,
        Document,
        DockTop,
        DockLeft,
        DockBottom,
        DockRight,
        Hidden
    }

    /// <summary>The states a content may take.</summary>
    [Flags]
    public enum DockAreas
    {
        Float = 1,
        DockLeft = 2,
        DockRight = 4,
        DockTop = 8,
        DockBottom = 16,
        Document = 32
    }

    /// <summary>How documents are shown; this stand-in shows one document area in every style.</summary>
    public enum DocumentStyle
    {
        DockingMdi,
        DockingWindow,
        DockingSdi,
        SystemMdi
    }

    /// <summary>A window that a DockPanel can show.</summary>
    public interface IDockContent
    {
        DockState DockState { get; }
        DockPanel DockPanel { get; }
        void Show(DockPanel dockPanel, DockState dockState);
    }

    /// <summary>Maps a persist string saved by DockPanel.SaveAsXml back to a content (null skips it).</summary>
    public delegate IDockContent DeserializeDockContent(string persistString);
}
