using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    /// <summary>
    /// Turns the measured condition values of a street part into condition grades (1.0 very good
    /// to 5.0 very bad) and combines them. A measured value is graded linearly between its three
    /// anchors, the values that give the grades 1.5, 3.5 and 4.5 (the same anchors that the
    /// condition wizard's colour hints show); 0 gives 1.0, and above the last anchor the grade rises
    /// with the last slope up to 5.0. A grade of -1 means "not entered" and is left out when grades
    /// are combined; the combination of nothing is -1.
    /// </summary>
    [ComVisible(false)]
    internal static class AP9Parameter
    {
        private static readonly double[] AnchorsRIS = { 1, 15, 25 };   // cracks, % of the area
        private static readonly double[] AnchorsFLI = { 1, 25, 40 };   // patches, % of the area
        private static readonly double[] AnchorsOBS = { 1, 25, 40 };   // surface damage, % of the area
        private static readonly double[] AnchorsSPT = { 4, 20, 30 };   // rut depth, mm

        private static readonly double[] Grades = { 1.5, 3.5, 4.5 };

        /// <summary>The grade of a measured value for its anchors; -1 for a value below 0 (not entered).</summary>
        internal static double Grade(double dValue, double[] aAnchors)
        {
            if (dValue < 0)
                return -1;
            double x0 = 0, g0 = 1.0;
            for (int i = 0; i < aAnchors.Length; i++)
            {
                if (dValue <= aAnchors[i])
                    return Math.Round(g0 + (Grades[i] - g0) * (dValue - x0) / (aAnchors[i] - x0), 2);
                x0 = aAnchors[i];
                g0 = Grades[i];
            }
            double slope = (Grades[2] - Grades[1]) / (aAnchors[2] - aAnchors[1]);
            return Math.Round(Math.Min(5.0, g0 + slope * (dValue - x0)), 2);
        }

        private static double Max(params double[] aGrades)
        {
            var given = aGrades.Where(g => g >= 0).ToList();
            return given.Count == 0 ? -1 : given.Max();
        }

        public static double calculateZWRIS(double dPercent)
        {
            return Grade(dPercent, AnchorsRIS);
        }

        public static double calculateZWFLI(double dPercent)
        {
            return Grade(dPercent, AnchorsFLI);
        }

        /// <summary>Surface damage; with spalling (bAusbrueche) the grade is at least 3.5.</summary>
        public static double calculateZWOBS(double dPercent, bool bAusbrueche)
        {
            double g = Grade(dPercent, AnchorsOBS);
            return bAusbrueche && g >= 0 ? Math.Max(g, Grades[1]) : g;
        }

        public static double calculateZWSPT(double dDepth)
        {
            return Grade(dDepth, AnchorsSPT);
        }

        /// <summary>Serviceability: the worse of evenness and rut depth (given in mm).</summary>
        public static double calculateTWGEB(double dZWAUN, double dSPTDepth)
        {
            return Max(dZWAUN, calculateZWSPT(dSPTDepth));
        }

        /// <summary>Surface: the worst of cracks, patches and surface damage (grades).</summary>
        public static double calculateTWRIO(double dZWRIS, double dZWFLI, double dZWOBS, bool bAusbrueche)
        {
            return Max(dZWRIS, dZWFLI, bAusbrueche && dZWOBS >= 0 ? Math.Max(dZWOBS, Grades[1]) : dZWOBS);
        }

        /// <summary>Substance: the surface value, or the rut depth's grade where that is worse.</summary>
        public static double calculateTWSUB(double dZWAUN, double dSPTDepth, double dTWRIO)
        {
            return Max(dTWRIO, calculateZWSPT(dSPTDepth));
        }

        /// <summary>The overall grade: the worst of the five grades.</summary>
        public static double calculateGW(double dZWAUN, double dZWSPT, double dZWRIS, double dZWOBS, double dZWFLI)
        {
            return Max(dZWAUN, dZWSPT, dZWRIS, dZWOBS, dZWFLI);
        }

        /// <summary>The condition class of a grade: 1 up to 1.5, 2 up to 3.5, 3 up to 4.5, else 4; 0 when not given.</summary>
        public static int calculateZustandsklasse(double dGrade)
        {
            if (dGrade < 0)
                return 0;
            int i = 0;
            while (i < Grades.Length && dGrade > Grades[i])
                i++;
            return i + 1;
        }

        /// <summary>The cross class of serviceability and surface, e.g. "23".</summary>
        public static string calculateKreuzklasse(double dTWGEB, double dTWRIO)
        {
            return calculateZustandsklasse(dTWGEB).ToString() + calculateZustandsklasse(dTWRIO).ToString();
        }
    }
}
