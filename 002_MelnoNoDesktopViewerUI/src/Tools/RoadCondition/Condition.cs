/*
 * Keeps the sub-scores of one road condition assessment and turns them into an overall value. A
 * value of -1 means "not set" throughout. ConditionValue returns the manual override when there is
 * one, and otherwise passes the five sub-scores to AP9Parameter.calculateGW. IsConsistent then
 * checks that result against the earlier value, which is stored as text.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    [Serializable()]
    [XmlType(AnonymousType = true)]
    [ComVisible(false)]
    public class Condition
    {
        public Condition()
        {
            // Without this call ZWAUN, ZWSPT, ZWRIS, ZWFLI and ZWOBS would start at 0 instead of
            // the -1 "unset" marker.
            ClearValues();
        }

        // XML text
        public string OldConditionValue { get; set; }
        public bool Renovated { get; set; }

        public double ZWAUN { get; set; }        
        public string ZWAUN_text { get; set; }
        
        public double ZWSPT { get; set; }        
        
        /// <summary>
        /// Each percent field starts at -1, so it reads as unset until it is assigned.
        /// </summary>
        private double _zwsptPercent = -1;
        public double ZWSPT_percent { get { return _zwsptPercent; } set { _zwsptPercent = value; } }
       
        public double ZWRIS { get; set; }

        private double _zwrisPercent = -1;
        public double ZWRIS_percent { get { return _zwrisPercent; } set { _zwrisPercent = value; } }
        
        public double ZWFLI { get; set; }

        private double _zwfliPercent = -1;
        public double ZWFLI_percent { get { return _zwfliPercent; } set { _zwfliPercent = value; } }
        
        public double ZWOBS { get; set; }

        public bool ZWOBS_Ausbrueche { get; set; }

        private double _zwobsPercent = -1;
        public double ZWOBS_percent { get { return _zwobsPercent; } set { _zwobsPercent = value; } }

        /// <summary>
        /// A public field: any non-null value replaces the calculated result completely.
        /// </summary>
        public double? ConditionValueOverwrite = null;
        public double ConditionValue
        {
            get
            {                
                // With an override of 2.5, the getter returns 2.5 even when every sub-score is
                // still -1.
                if (ConditionValueOverwrite!=null)
                {
                    return (double)ConditionValueOverwrite;
                }
                return CalculateCondition();               
            }
        }

        /// <summary>
        /// Every member is a value type, a nullable double or an immutable string, so the shallow
        /// copy does not share anything that can be changed.
        /// </summary>
        public Condition Clone()
        {
            return (Condition)MemberwiseClone();
        }

        public void ClearValues()
        {
            ZWAUN_text = null;
            // Renovated, ZWOBS_Ausbrueche, OldConditionValue and ConditionValueOverwrite are not
            // reset here.
            ZWAUN = ZWSPT = ZWRIS = ZWFLI = ZWOBS = -1;
            _zwsptPercent = _zwrisPercent = _zwfliPercent = _zwobsPercent = -1;
        }

        public bool IsConsistent()
        {
            // A result that is not yet known counts as consistent.
            if (ConditionValue == -1) return true;
            if (!Renovated && OldConditionValue != null)
            {
                double var;
                // If the part is not renovated, the value may not fall below the old one. For
                // example, old text "3.0" and a current value of 2.5 gives false. Old text that
                // cannot be parsed passes.
                if (double.TryParse(OldConditionValue, out var) && ConditionValue< var)
                {
                    return false;
                }
                
            }
            return true;
        }

        public double CalculateCondition()
        {
            // A single unset sub-score makes the whole result -1, and calculateGW is not called.
            if (this.ZWAUN == -1 || this.ZWSPT == -1 || this.ZWRIS == -1 || this.ZWOBS== -1 || this.ZWFLI == -1)
                return -1;
            return
                AP9Parameter.calculateGW(this.ZWAUN, this.ZWSPT, this.ZWRIS,  this.ZWOBS, this.ZWFLI);
        }

    }
}
