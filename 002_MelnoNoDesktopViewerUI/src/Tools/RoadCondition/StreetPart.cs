/*
 * Represents one section of a street. It carries its own Condition, working status, comment,
 * screenshot list and last-edit details. Overlay and Parent are runtime links that are left out of
 * both binary and XML serialization. Clone creates an independent copy without those links, and
 * GetRowValues flattens the part into a table row.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    [Serializable()]
    [XmlType(AnonymousType = true)]
    [ComVisible(false)]
    public class StreetPart
    {
        public StreetPart()
        {            
            // Each new part gets its own Condition with all values unset and starts visible.
            Condition = new Condition();
            this.Show = true;
        }

    
        public string Name { get; set; }

        /// <summary>
        /// NonSerialized covers binary serialization and XmlIgnore covers XML, so after loading
        /// these two links must be set again.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public IOverlay Overlay;

        [NonSerialized]
        [XmlIgnore]
        public StreetSection Parent;

        public int ShapeIndex { get; set; }

        public StreetPartWorkingStatus Status { get; set; }
       
        public string UserComment { get; set; }

        public List<string> ScreenShots { get; set; }

        public DateTime LastEdited { get; set; }

        public string LastEditedUser { get; set; }

        public string CorrectStreetSurface { get; set; }

        public Condition Condition { get; set; }

        public bool Show { get; set; }

        public StreetPart Clone()
        {
            // MemberwiseClone shares reference members. The screenshot list and the Condition are
            // therefore copied again below, so that edits to the clone leave the original
            // untouched. Parent and Overlay are cleared, and the caller must attach them again.
            var c = (StreetPart) MemberwiseClone();
            c.Parent = null;
            c.Overlay = null;
            c.Show = Show;
            if (c.ScreenShots != null)
            {
                c.ScreenShots = new List<string>(c.ScreenShots);
            }
            c.Condition = Condition.Clone();
            return c;

        }

        public object[] GetRowValues()
        {
            // The row values are, in order, the visibility flag, the name, and the status enum
            // name as text.
            return new object[] {Show,Name, Status.ToString()};
        }

    }  
}
