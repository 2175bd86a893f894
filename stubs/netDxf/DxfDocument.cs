// Stand-in for netDxf.DxfDocument (not served): keeps points, polylines and 3D faces with their layers,
// writes them as an ASCII DXF (HEADER, TABLES/LAYER, ENTITIES) and reads such a file back (POINT,
// POLYLINE/VERTEX/SEQEND, LWPOLYLINE, 3DFACE, LAYER). See Vector3.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;

namespace netDxf
{
    public class DxfDocument
    {
        private readonly Dictionary<string, Layer> _layers = new Dictionary<string, Layer>(StringComparer.OrdinalIgnoreCase);

        public DxfDocument() : this(DxfVersion.AutoCad2000)
        {
        }

        public DxfDocument(DxfVersion version)
        {
            Version = version;
            Points = new List<Point>();
            Polylines = new List<Polyline>();
            Faces3d = new List<Face3d>();
            GetLayer("0");
        }

        public DxfVersion Version { get; private set; }
        public List<Point> Points { get; private set; }
        public List<Polyline> Polylines { get; private set; }
        public List<Face3d> Faces3d { get; private set; }

        public IEnumerable<Layer> Layers
        {
            get { return _layers.Values; }
        }

        private Layer GetLayer(string name)
        {
            Layer layer;
            if (!_layers.TryGetValue(name, out layer))
            {
                layer = new Layer(name);
                _layers.Add(name, layer);
            }
            return layer;
        }

        public void AddEntity(EntityObject entity)
        {
            if (entity == null) throw new ArgumentNullException(nameof(entity));
            if (entity.Layer == null) entity.Layer = GetLayer("0");
            else if (!_layers.ContainsKey(entity.Layer.Name)) _layers.Add(entity.Layer.Name, entity.Layer);
            else entity.Layer = _layers[entity.Layer.Name];
            if (entity is Point) Points.Add((Point)entity);
            else if (entity is Polyline) Polylines.Add((Polyline)entity);
            else if (entity is Face3d) Faces3d.Add((Face3d)entity);
            else throw new NotSupportedException(entity.GetType().Name);
        }

        #region Writing

        public void Save(string file, bool isBinary = false)
        {
            // Binary output throws NotSupportedException here and Save returns nothing, whereas
            // netDxf writes a binary DXF when isBinary is true.
            if (isBinary) throw new NotSupportedException("Binary DXF is not written.");
            using (var w = new StreamWriter(file, false, System.Text.Encoding.ASCII))
            {
                w.NewLine = "\r\n";
                Pair(w, 0, "SECTION");
                Pair(w, 2, "HEADER");
                Pair(w, 9, "$ACADVER");
                // Version is never consulted. Every file is tagged AC1009 and holds only a HEADER,
                // one LAYER table and ENTITIES, whereas netDxf writes the header, tables, blocks
                // and objects of the chosen version.
                Pair(w, 1, "AC1009");
                Pair(w, 0, "ENDSEC");

                Pair(w, 0, "SECTION");
                Pair(w, 2, "TABLES");
                Pair(w, 0, "TABLE");
                Pair(w, 2, "LAYER");
                Pair(w, 70, _layers.Count.ToString(CultureInfo.InvariantCulture));
                foreach (var layer in _layers.Values)
                {
                    Pair(w, 0, "LAYER");
                    Pair(w, 2, layer.Name);
                    Pair(w, 70, "0");
                    Pair(w, 62, layer.Color.Index.ToString(CultureInfo.InvariantCulture));
                    Pair(w, 6, "CONTINUOUS");
                }
                Pair(w, 0, "ENDTAB");
                Pair(w, 0, "ENDSEC");

                Pair(w, 0, "SECTION");
                Pair(w, 2, "ENTITIES");
                foreach (var p in Points)
                {
                    Entity(w, "POINT", p);
                    Vertex(w, 0, p.Location);
                }
                foreach (var l in Polylines)
                {
                    Entity(w, "POLYLINE", l);
                    Pair(w, 66, "1");
                    Vertex(w, 0, new Vector3());
                    // 8: 3D polyline; 1: closed.
                    Pair(w, 70, ((l.IsClosed ? 1 : 0) | 8).ToString(CultureInfo.InvariantCulture));
                    foreach (var v in l.Vertexes)
                    {
                        Pair(w, 0, "VERTEX");
                        Pair(w, 8, l.Layer.Name);
                        Vertex(w, 0, v.Location);
                        Pair(w, 70, "32");
                    }
                    Pair(w, 0, "SEQEND");
                    Pair(w, 8, l.Layer.Name);
                }
                foreach (var f in Faces3d)
                {
                    Entity(w, "3DFACE", f);
                    Vertex(w, 0, f.FirstVertex);
                    Vertex(w, 1, f.SecondVertex);
                    Vertex(w, 2, f.ThirdVertex);
                    Vertex(w, 3, f.FourthVertex);
                    if (!f.IsVisible) Pair(w, 70, "15");
                }
                Pair(w, 0, "ENDSEC");
                Pair(w, 0, "EOF");
            }
        }

        private static void Entity(StreamWriter w, string type, EntityObject e)
        {
            Pair(w, 0, type);
            Pair(w, 8, e.Layer.Name);
            if (e.Color != null && !e.Color.IsByLayer)
            {
                Pair(w, 62, e.Color.Index.ToString(CultureInfo.InvariantCulture));
                if (e.Color.UseTrueColor) Pair(w, 420, e.Color.TrueColor.ToString(CultureInfo.InvariantCulture));
            }
        }

        private static void Vertex(StreamWriter w, int n, Vector3 v)
        {
            Pair(w, 10 + n, v.X.ToString("R", CultureInfo.InvariantCulture));
            Pair(w, 20 + n, v.Y.ToString("R", CultureInfo.InvariantCulture));
            Pair(w, 30 + n, v.Z.ToString("R", CultureInfo.InvariantCulture));
        }

        private static void Pair(StreamWriter w, int code, string value)
        {
            w.WriteLine(code.ToString(CultureInfo.InvariantCulture).PadLeft(3));
            w.WriteLine(value);
        }

        #endregion

        #region Reading

        /// <summary>Reads an ASCII DXF file; entities of other types are skipped.</summary>
        public static DxfDocument Load(string file)
        {
            var pairs = new List<KeyValuePair<int, string>>();
            using (var r = new StreamReader(file))
            {
                string code;
                while ((code = r.ReadLine()) != null)
                {
                    string value = r.ReadLine();
                    if (value == null) break;
                    int c;
                    // Only ASCII DXF is parsed. A code line that is not an integer, as in a binary
                    // file, throws InvalidDataException, while netDxf also reads binary DXF.
                    if (!int.TryParse(code.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out c))
                        throw new InvalidDataException("Not an ASCII DXF file: " + file);
                    pairs.Add(new KeyValuePair<int, string>(c, value.Trim()));
                }
            }
            // Version stays Unknown whatever $ACADVER the file holds, and the HEADER values are
            // skipped, whereas netDxf takes the version from the header.
            var doc = new DxfDocument(DxfVersion.Unknown);
            // Split into records, each starting at a group code 0.
            var records = new List<List<KeyValuePair<int, string>>>();
            foreach (var p in pairs)
            {
                if (p.Key == 0 || records.Count == 0) records.Add(new List<KeyValuePair<int, string>>());
                records[records.Count - 1].Add(p);
            }
            string section = null;
            Polyline open = null;
            foreach (var rec in records)
            {
                string type = rec[0].Key == 0 ? rec[0].Value : null;
                if (type == "SECTION") { section = Str(rec, 2); continue; }
                if (type == "ENDSEC") { section = null; continue; }
                if (section == "TABLES" && type == "LAYER" && Str(rec, 2) != null)
                {
                    var layer = doc.GetLayer(Str(rec, 2));
                    // DXF marks a layer that is off with a negative colour, which only loses its
                    // sign here; netDxf makes such a layer not visible.
                    layer.Color = new AciColor((short)Math.Abs(Int(rec, 62, 7)));
                    continue;
                }
                if (section != "ENTITIES") continue;
                switch (type)
                {
                    case "POINT":
                        doc.AddRead(new Point(Vec(rec, 0)), rec);
                        break;
                    case "3DFACE":
                        var face = new Face3d(Vec(rec, 0), Vec(rec, 1), Vec(rec, 2), Has(rec, 13) ? Vec(rec, 3) : Vec(rec, 2));
                        face.IsVisible = (Int(rec, 60, 0) & 1) == 0;
                        doc.AddRead(face, rec);
                        break;
                    case "POLYLINE":
                        open = new Polyline(new PolylineVertex[0], (Int(rec, 70, 0) & 1) != 0);
                        doc.AddRead(open, rec);
                        break;
                    case "VERTEX":
                        if (open != null)
                        {
                            var v = Vec(rec, 0);
                            open.Vertexes.Add(new PolylineVertex(v.X, v.Y, v.Z));
                        }
                        break;
                    case "SEQEND":
                        open = null;
                        break;
                    // netDxf loads LWPOLYLINE as its own lightweight polyline entity; here it
                    // becomes a Polyline whose vertices all take the elevation from code 38.
                    case "LWPOLYLINE":
                        var lw = new Polyline(new PolylineVertex[0], (Int(rec, 70, 0) & 1) != 0);
                        double elevation = Dbl(rec, 38, 0);
                        var xs = rec.Where(p => p.Key == 10).Select(p => Parse(p.Value)).ToList();
                        var ys = rec.Where(p => p.Key == 20).Select(p => Parse(p.Value)).ToList();
                        for (int i = 0; i < Math.Min(xs.Count, ys.Count); i++) lw.Vertexes.Add(new PolylineVertex(xs[i], ys[i], elevation));
                        doc.AddRead(lw, rec);
                        break;
                }
            }
            return doc;
        }

        private void AddRead(EntityObject e, List<KeyValuePair<int, string>> rec)
        {
            e.Layer = GetLayer(Str(rec, 8) ?? "0");
            short index = (short)Int(rec, 62, 256);
            e.Color = Has(rec, 420) ? AciColor.FromTrueColor(index, Int(rec, 420, 0)) : new AciColor(index);
            AddEntity(e);
        }

        private static bool Has(List<KeyValuePair<int, string>> rec, int code)
        {
            return rec.Any(p => p.Key == code);
        }

        private static string Str(List<KeyValuePair<int, string>> rec, int code)
        {
            foreach (var p in rec) if (p.Key == code) return p.Value;
            return null;
        }

        private static int Int(List<KeyValuePair<int, string>> rec, int code, int fallback)
        {
            var s = Str(rec, code);
            int v;
            return s != null && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : fallback;
        }

        private static double Dbl(List<KeyValuePair<int, string>> rec, int code, double fallback)
        {
            var s = Str(rec, code);
            return s != null ? Parse(s) : fallback;
        }

        private static double Parse(string s)
        {
            return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static Vector3 Vec(List<KeyValuePair<int, string>> rec, int n)
        {
            return new Vector3(Dbl(rec, 10 + n, 0), Dbl(rec, 20 + n, 0), Dbl(rec, 30 + n, 0));
        }

        #endregion
    }
}
