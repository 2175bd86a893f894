// Stand-in for DbaseFileHeader of NetTopologySuite 1.x's shapefile package: the columns and
// record count of a .dbf file that DbaseFileWriter writes.
using System.Collections.Generic;

namespace NetTopologySuite.IO
{
    public class DbaseFileHeader
    {
        internal readonly List<(string Name, char Type, int Length, int DecimalCount)> Columns = new List<(string, char, int, int)>();

        public int NumRecords { get; set; }

        public void AddColumn(string fieldName, char fieldType, int fieldLength, int decimalCount)
        {
            Columns.Add((fieldName, fieldType, fieldLength, decimalCount));
        }
    }
}
