/*
 * Carries the parameters of one model fetch (a URL, two start locations and two ids) and gives
 * instances value equality over those five fields.
 */
using System;
using Shared.Classes;

namespace MelnoNo.BasicRuntime.Streaming
{
    internal class FetchModelContext
    {
        internal FetchModelContext(string url, Location start, Location locStartLookAtTarget, string strJumptoId, string highlightId)
        {
            Start = start;
            StartLookAtTarget = locStartLookAtTarget;
            Url = url;
            HighlightId = highlightId;
            JumptoId = strJumptoId;
        }
        /// <summary>
        /// Url is the only settable member and counts in equality and hashing, so setting it
        /// changes both.
        /// </summary>
        public string Url { get; internal set; }
        public readonly Location Start;
        public readonly Location StartLookAtTarget;
        public readonly string HighlightId;
        public readonly string JumptoId;

        public override bool Equals(Object obj)
        {
            // A null or non-FetchModelContext argument becomes null here and so compares unequal.
            return Equals(obj as FetchModelContext);
        }

        public bool Equals(FetchModelContext other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The static Equals tolerates nulls, so fields that are null in both contexts count as
            // equal.
            return Equals(other.Start, Start) && 
                   Equals(other.StartLookAtTarget, StartLookAtTarget) &&
                   Equals(other.HighlightId, HighlightId) &&
                   Equals(other.JumptoId, JumptoId) &&
                   Equals(other.Url, Url);
        }

        public override int GetHashCode()
        {
            // Folds the fields Equals compares, multiplying by 397 before each XOR; null fields
            // add 0, so an all-null context hashes to 0.
            return ((((((Start != null ? Start.GetHashCode() : 0) * 397 ^
                        (StartLookAtTarget != null ? StartLookAtTarget.GetHashCode() : 0))*397 ^
                       (HighlightId != null ? HighlightId.GetHashCode() : 0))*397 ^ 
                       (JumptoId != null ? JumptoId.GetHashCode() : 0))*397 ^
                       (Url != null ? Url.GetHashCode() : 0)));
        }
    }
}
