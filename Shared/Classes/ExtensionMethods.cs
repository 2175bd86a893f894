using System;
using System.Windows.Forms;

namespace Shared.Classes
{
    /// <summary>
    /// Extension methods for controls.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>Sets the value, clamped into the control's range (a plain set throws outside it).</summary>
        public static void SetValueSafe(this NumericUpDown control, decimal value)
        {
            control.Value = Math.Max(control.Minimum, Math.Min(control.Maximum, value));
        }

        /// <summary>Sets the value, clamped into the control's range (a plain set throws outside it).</summary>
        public static void SetValueSafe(this TrackBar control, int value)
        {
            control.Value = Math.Max(control.Minimum, Math.Min(control.Maximum, value));
        }
    }
}
