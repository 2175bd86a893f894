/*
 * Wraps one StreetPart as a data-bound row for the road condition tool. It exposes the part's
 * condition values as invariant-culture strings, and its setters parse the text, write it back to
 * the part, mark the row dirty and raise PropertyChanged. Entering all five ZW values can move the
 * status from NONE to DONE on its own. Static helpers turn one part's values into a "key=value;"
 * clipboard string and apply such a string to many rows. Other static helpers build screenshot
 * file names from the street, section and part names.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    [System.Runtime.InteropServices.ComVisible(false)]
    class StreetPartBinding : INotifyPropertyChanged
    {
        /// <summary>
        /// The wrapped part; every property reads or writes it directly, so changes reach the model
        /// at once.
        /// </summary>
        readonly StreetPart _part;
        /// <summary>
        /// Grid row index given at construction and returned unchanged by GetRowIdx.
        /// </summary>
        readonly int _rowIdx;

        /// <summary>
        /// True while PropertyChanged handlers run; any Dirty call in that time returns false, so
        /// edits made by a handler neither mark the row dirty nor raise another event.
        /// </summary>
        bool _bChanging;
        /// <summary>
        /// Set by any Dirty overload that sees a real change and never cleared here, so IsDirty
        /// stays true once any edit has been recorded.
        /// </summary>
        bool _bDirty;

        /// <summary>
        /// Serializes one part as "Key=value;" pairs. Numbers use invariant culture, so
        /// SetCopyClipBoardValues can parse them back. Comment is last and has no trailing
        /// separator.
        /// </summary>
        public static string GetCopyClipBoardValues(StreetPartBinding partbin)
        {
            StringBuilder sb = new StringBuilder();
            StreetPart part = partbin.GetPart();
            sb.Append("Status=").Append(part.Status).Append(";");
            sb.Append("ZWAUN=").Append(part.Condition.ZWAUN.ToString(CultureInfo.InvariantCulture)).Append(";");
            sb.Append("ZWAUN_text=").Append(part.Condition.ZWAUN_text).Append(";");
            sb.Append("ZWRIS=").Append(part.Condition.ZWRIS.ToString(CultureInfo.InvariantCulture)).Append(";");
            sb.Append("ZWRIS_percent=").Append(part.Condition.ZWRIS_percent.ToString(CultureInfo.InvariantCulture)).Append(";");
            sb.Append("ZWFLI=").Append(part.Condition.ZWFLI.ToString(CultureInfo.InvariantCulture)).Append(";");
            sb.Append("ZWFLI_percent=").Append(part.Condition.ZWFLI_percent.ToString(CultureInfo.InvariantCulture)).Append(";");
            sb.Append("ZWOBS=").Append(part.Condition.ZWOBS.ToString(CultureInfo.InvariantCulture)).Append(";");
            sb.Append("ZWOBS_percent=").Append(part.Condition.ZWOBS_percent.ToString(CultureInfo.InvariantCulture)).Append(";");
            sb.Append("ZWOBS_Ausbrueche=").Append(part.Condition.ZWOBS_Ausbrueche.ToString(CultureInfo.InvariantCulture)).Append(";");
            sb.Append("ZWSPT=").Append(part.Condition.ZWSPT.ToString(CultureInfo.InvariantCulture)).Append(";");
            sb.Append("ZWSPT_percent=").Append(part.Condition.ZWSPT_percent.ToString(CultureInfo.InvariantCulture)).Append(";");
            sb.Append("Comment=").Append(part.UserComment);

            return sb.ToString();
        }


        /// <summary>
        /// Applies a clipboard string to every row in parts and returns true if any value other
        /// than Comment was applied. For example, "ZWAUN=2.5;Comment=" sets ZWAUN to 2.5 on each
        /// row, sets each Comment to null and returns true.
        /// </summary>
        public static bool SetCopyClipBoardValues(string clipboard, IList<StreetPartBinding> parts)
        {
            bool bChanged = false;
            // Values are not escaped, so a value containing ';' splits into extra pieces.
            string[] keyvalues = clipboard.Split(';');
            foreach (string keyvalue in keyvalues)
            {
                string[] kv = keyvalue.Split('=');
                // Any piece without exactly one '=' is skipped; a comment containing '=' is
                // therefore never pasted.
                if (kv.Length == 2)
                {
                    double d;
                    bool b;

                    if (kv[0] == "Status")
                    {
                        try
                        {
                            // Enum.Parse throws on an unknown name, and the catch below drops that
                            // pair without stopping the loop.
                            object o = Enum.Parse(typeof(StreetPartWorkingStatus), kv[1]);
                            if (o != null)
                            {
                                StreetPartWorkingStatus newStatus = (StreetPartWorkingStatus)o;
                                foreach (StreetPartBinding sp in parts)
                                {
                                    // Goes through the Status property, so each row gets the dirty
                                    // check and change event.
                                    sp.Status = newStatus;
                                }
                                bChanged = true;
                            }
                        }
                        catch (Exception) { }
                    }
                    if (kv[0] == "Comment")
                    {
                        foreach (StreetPartBinding sp in parts)
                        {
                            // An empty value stores null, not "". Comment changes do not set
                            // bChanged.
                            sp.Comment = (String.IsNullOrEmpty(kv[1]) ? null : kv[1]);
                        }
                    }
                    if (kv[0] == "ZWOBS_Ausbrueche")
                    {
                        if (bool.TryParse(kv[1], out b))
                        {
                            foreach (StreetPartBinding sp in parts)
                            {
                                // Writes straight to the model's Condition, so the binding's dirty
                                // flag and change events are not touched. The same holds for
                                // ZWAUN_text and every numeric key below.
                                sp.GetPart().Condition.ZWOBS_Ausbrueche = b;
                            }
                            bChanged = true;
                        }
                    }
                    if (kv[0] == "ZWAUN_text")
                    {
                        foreach (StreetPartBinding sp in parts)
                        {
                            sp.GetPart().Condition.ZWAUN_text = kv[1];
                        }
                        bChanged = true;
                    }
                    // Every value is tried as a number, including Status and Comment, but only the
                    // keys in the switch below are applied. NumberStyles.Any with invariant
                    // culture reads "1.5" as one and a half.
                    if (double.TryParse(kv[1], NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                    {
                        switch (kv[0])
                        {
                            case "ZWAUN":
                                foreach (StreetPartBinding sp in parts)
                                {
                                    sp.GetPart().Condition.ZWAUN = d;
                                }
                                bChanged = true;
                                break;
                            case "ZWRIS":
                                foreach (StreetPartBinding sp in parts)
                                {
                                    sp.GetPart().Condition.ZWRIS = d;
                                }
                                bChanged = true;
                                break;
                            case "ZWRIS_percent":
                                foreach (StreetPartBinding sp in parts)
                                {
                                    sp.GetPart().Condition.ZWRIS_percent = d;
                                }
                                bChanged = true;
                                break;
                            case "ZWFLI":
                                foreach (StreetPartBinding sp in parts)
                                {
                                    sp.GetPart().Condition.ZWFLI = d;
                                }
                                bChanged = true;
                                break;
                            case "ZWFLI_percent":
                                foreach (StreetPartBinding sp in parts)
                                {
                                    sp.GetPart().Condition.ZWFLI_percent = d;
                                }
                                bChanged = true;
                                break;
                            case "ZWOBS":
                                foreach (StreetPartBinding sp in parts)
                                {
                                    sp.GetPart().Condition.ZWOBS = d;
                                }
                                bChanged = true;
                                break;
                            case "ZWOBS_percent":
                                foreach (StreetPartBinding sp in parts)
                                {
                                    sp.GetPart().Condition.ZWOBS_percent = d;
                                }
                                bChanged = true;
                                break;
                            case "ZWSPT":
                                foreach (StreetPartBinding sp in parts)
                                {
                                    sp.GetPart().Condition.ZWSPT = d;
                                }
                                bChanged = true;
                                break;
                            case "ZWSPT_percent":
                                foreach (StreetPartBinding sp in parts)
                                {
                                    sp.GetPart().Condition.ZWSPT_percent = d;
                                }
                                bChanged = true;
                                break;
                            default:
                                // do nothing
                                break;
                        }
                    }
                }
            }
            return bChanged;
        }

        /// <summary>
        /// For example, street "Main", section "3", part "A" and nr 2 give "Main_3_A_2.jpg". It
        /// assumes the part has a parent and a grandparent.
        /// </summary>
        public static string GetScreenShotName(StreetPart part, int nr)
        {
            return part.Parent.Parent.StreetName + "_" + part.Parent.Section + "_" + part.Name + "_" + nr + ".jpg";
        }

        public static string GetNextScreenShotName(StreetPart part)
        {
            // The next number is the count of existing screenshots, so numbering starts at 0, and
            // a null list also gives 0.
            int c = part.ScreenShots != null ? part.ScreenShots.Count : 0;
            return GetScreenShotName(part, c);
        }

        public StreetPartBinding(int rowIdx, StreetPart part)
        {
            _rowIdx = rowIdx;
            _part = part;

            // Passes the part's own list, so SetScreenShots builds only the display text and keeps
            // that list rather than copying it.
            SetScreenShots(part.ScreenShots);
        }

        public string PartName
        {
            get { 
                return _part.Name;
            }
        }

        public StreetPartWorkingStatus Status
        {
            get { return _part.Status; }
            set
            {
                bool bChanged = Dirty(_part.Status, value);
                _part.Status = value;
                Changed(bChanged, "Status");
            }
        }

        /// <summary>
        /// Display text built by SetScreenShots. Setting it raises no change event.
        /// </summary>
        public string Screenshots
        {
            get;
            private set;
        }

        public string Condition1
        {
            get { return _part.Condition.OldConditionValue; }
        }

        public string Condition2
        {
            get { return _part.Condition.ConditionValue.ToString(CultureInfo.InvariantCulture); }
        }

        public bool Renovated
        {
            get { return _part.Condition.Renovated; }
        }


        /// <summary>
        /// Each ZW setter parses with invariant culture and throws on text that is not a number. It
        /// clears ConditionValueOverwrite even when the value is unchanged, raises an event only on
        /// a real change, and then checks for automatic completion.
        /// </summary>
        public string ZWAUN
        {
            get
            {
                return _part.Condition.ZWAUN.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                double d = double.Parse(value, CultureInfo.InvariantCulture);
                bool b = Dirty(_part.Condition.ZWAUN, d);
                _part.Condition.ZWAUN = d;
                _part.Condition.ConditionValueOverwrite = null;
                Changed(b, "ZWAUN");
                SetAutoStatus();
            }
        }

        public string ZWSPT
        {
            get
            {
                return _part.Condition.ZWSPT.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                double d = double.Parse(value, CultureInfo.InvariantCulture);
                bool b = Dirty(_part.Condition.ZWSPT, d);
                _part.Condition.ZWSPT = d;
                _part.Condition.ConditionValueOverwrite = null;
                Changed(b, "ZWSPT");
                SetAutoStatus();
            }
        }

        public string ZWRIS
        {
            get
            {
                return _part.Condition.ZWRIS.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                double d = double.Parse(value, CultureInfo.InvariantCulture);
                bool b = Dirty(_part.Condition.ZWRIS, d);
                _part.Condition.ZWRIS = d;
                _part.Condition.ConditionValueOverwrite = null;
                Changed(b, "ZWRIS");
                SetAutoStatus();
            }
        }

        public string ZWFLI
        {
            get
            {
                return _part.Condition.ZWFLI.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                double d = double.Parse(value, CultureInfo.InvariantCulture);
                bool b = Dirty(_part.Condition.ZWFLI, d);
                _part.Condition.ZWFLI = d;
                _part.Condition.ConditionValueOverwrite = null;
                Changed(b, "ZWFLI");
                SetAutoStatus();
            }
        }

        public string ZWOBS
        {
            get
            {
                return _part.Condition.ZWOBS.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                double d = double.Parse(value, CultureInfo.InvariantCulture);
                bool b = Dirty(_part.Condition.ZWOBS, d);
                _part.Condition.ZWOBS = d;
                _part.Condition.ConditionValueOverwrite = null;
                Changed(b, "ZWOBS");
                SetAutoStatus();
            }
        }

        /// <summary>
        /// Compared as strings, so changing null to "" counts as a change and marks the row dirty.
        /// </summary>
        public string Comment
        {
            get
            {
                return _part.UserComment;
            }
            set
            {
                bool b = Dirty(_part.UserComment, value);
                _part.UserComment = value;
                Changed(b, "Comment");
            }
        }

        /// <summary>
        /// Used for the Status enum. Both values are compared as integers via ToInt32.
        /// </summary>
        bool Dirty(IConvertible a, IConvertible b)
        {
            if (a.ToInt32(null) != b.ToInt32(null) && !_bChanging)
            {
                _bDirty = true;
                return true;
            }

            return false;
        }

        bool Dirty(double a, double b)
        {
            if (a != b && !_bChanging)
            {
                _bDirty = true;
                return true;
            }

            return false;
        }

        bool Dirty(string a, string b)
        {
            if (a != b && !_bChanging)
            {
                _bDirty = true;
                return true;
            }

            return false;
        }

        public bool IsDirty()
        {
            return _bDirty;
        }

        public StreetPart GetPart()
        {
            return _part;
        }

        public int GetRowIdx()
        {
            return _rowIdx;
        }

        /// <summary>
        /// A chained assignment passes "-1" to each setter in turn, so every ZW value is marked
        /// dirty and may raise an event. SetAutoStatus cannot fire on "-1", and
        /// Condition.ClearValues then runs on the model.
        /// </summary>
        public void ClearValues()
        {
            ZWAUN = "-1";
            ZWAUN = ZWFLI = ZWOBS = ZWRIS = ZWSPT = "-1";
            _part.Condition.ClearValues();
        }

        /// <summary>
        /// A null list leaves both the display text and the part's list unchanged.
        /// </summary>
        public void SetScreenShots(IList<string> screenShots)
        {
            if (screenShots == null)
                return;

            StringBuilder sb = new StringBuilder();
            int idx = 0;
            foreach (string file in screenShots)
            {
                // The first file is prefixed with the total count. For example, three files give
                // "[3] a.jpg;b.jpg;c.jpg", and an empty list gives "".
                if (idx++ > 0)
                    sb.Append(';');
                else
                    sb.Append("[").Append(screenShots.Count).Append("] ");
                sb.Append(Path.GetFileName(file));
            }
            Screenshots = sb.ToString();

            // A different list is copied, so later changes to the caller's list do not reach the
            // part.
            if (screenShots != _part.ScreenShots)
            {
                _part.ScreenShots = new List<string>(screenShots);
            }
        }

        /// <summary>
        /// The getters format doubles and are never empty, so in practice this checks that none of
        /// the five values is "-1". It sets DONE through the Status property, which marks the row
        /// dirty and raises "Status". It never changes any status other than NONE.
        /// </summary>
        void SetAutoStatus()
        {
            if (Status == StreetPartWorkingStatus.NONE &&
                !string.IsNullOrEmpty(ZWAUN) && ZWAUN != "-1" &&
                !string.IsNullOrEmpty(ZWSPT) && ZWSPT != "-1" &&
                !string.IsNullOrEmpty(ZWRIS) && ZWRIS != "-1" &&
                !string.IsNullOrEmpty(ZWOBS) && ZWOBS != "-1" &&
                !string.IsNullOrEmpty(ZWFLI) && ZWFLI != "-1")
            {
                Status = StreetPartWorkingStatus.DONE;
            }
        }

        /// <summary>
        /// The flag is set only while handlers run, and the finally block resets it even if a
        /// handler throws.
        /// </summary>
        void Changed(bool bFire, string propName)
        {
            if (!_bChanging & bFire)
            {
                if (PropertyChanged != null)
                {
                    _bChanging = true;
                    try
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(propName));
                    }
                    finally
                    {
                        _bChanging = false;
                    }
                }
            }
            _bChanging = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event directly, with no guard and no dirty marking, for changes made outside
        /// these setters.
        /// </summary>
        public void FirePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
