/*
 * Orders floats largest first by reversing float.CompareTo, so Compare(2, 1) is negative.
 */
using System;
using System.Collections.Generic;

namespace MelnoNo.BasicRuntime.Streaming
{
    class DescendingFloatComparer : IComparer<float>
    {
        #region IComparer<float> Members

        public int Compare(float x, float y)
        {
            return y.CompareTo(x);
        }

        #endregion
    }
}
