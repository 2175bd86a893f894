using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    /// <summary>
    /// A street: its sections, under the key that names its folder below "Streets".
    /// </summary>
    [ComVisible(false)]
    public class Street : List<StreetSection>
    {
        public Street(string strStreetKey, int iCapacity)
            : base(iCapacity)
        {
            StreetKey = strStreetKey;
            Show = true;
        }

        public string StreetKey { get; private set; }

        /// <summary>
        /// The name that the sections carry; the key when no section names the street.
        /// </summary>
        public string StreetName
        {
            get
            {
                var section = this.FirstOrDefault(s => !string.IsNullOrEmpty(s.StreetName));
                return section != null ? section.StreetName : StreetKey;
            }
        }

        public bool Show { get; set; }

        /// <summary>
        /// Row values in the order of the streets grid: visibility, key, name, sections, parts,
        /// externally marked, internally marked, percentage done. The status is the one that
        /// colours the row (see StreetSection.GetStatus).
        /// </summary>
        public object[] GetRowValues(out StreetPartWorkingStatus status)
        {
            var parts = this.SelectMany(s => s.StreetParts).ToList();
            status = StreetSection.GetStatus(parts);
            return new object[]
            {
                Show, StreetKey, StreetName, Count, parts.Count,
                parts.Count(p => p.Status == StreetPartWorkingStatus.MARKED_extern),
                parts.Count(p => p.Status == StreetPartWorkingStatus.MARKED_intern),
                StreetSection.PercentageDone(parts)
            };
        }
    }
}
