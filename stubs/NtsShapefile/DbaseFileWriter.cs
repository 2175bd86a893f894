// Stand-in for DbaseFileWriter of NetTopologySuite 1.x's shapefile package: writes a .dbf file
// value by value, handing on to NetTopologySuite.IO.Esri.Shapefile's DbfWriter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;

namespace NetTopologySuite.IO
{
    public class DbaseFileWriter
    {
        private readonly string _path;
        private Stream _stream;
        private DbfWriter _writer;
        private List<DbfField> _fields;
        private int _iField;

        public DbaseFileWriter(string filename)
        {
            _path = filename;
        }

        /// <summary>Starts the file with the header's columns.</summary>
        public void Write(DbaseFileHeader header)
        {
            _fields = new List<DbfField>();
            foreach (var c in header.Columns)
            {
                switch (char.ToUpperInvariant(c.Type))
                {
                    case 'C': _fields.Add(new DbfCharacterField(c.Name, c.Length)); break;
                    case 'L': _fields.Add(new DbfLogicalField(c.Name, 1)); break;
                    case 'D': _fields.Add(new DbfDateField(c.Name, 8)); break;
                    default:
                        _fields.Add(c.DecimalCount > 0 ? new DbfNumericDoubleField(c.Name, c.Length, c.DecimalCount) : (DbfField)new DbfNumericInt32Field(c.Name, Math.Min(c.Length, 11)));
                        break;
                }
            }
            _stream = File.Create(_path);
            _writer = new DbfWriter(_stream, _fields, Encoding.GetEncoding(28591));
        }

        /// <summary>The next value of the current record; the record is written when it is full.</summary>
        public void Write(double number, int length, int decimalCount)
        {
            DbfField field = _fields[_iField];
            field.Value = field is DbfNumericInt32Field ? (object)Convert.ToInt32(number) : number;
            if (++_iField == _fields.Count)
            {
                _writer.Write();
                _iField = 0;
            }
        }

        public void Close()
        {
            _writer?.Dispose();
            _stream?.Dispose();
            _writer = null;
            _stream = null;
        }
    }
}
