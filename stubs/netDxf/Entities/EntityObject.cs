// Stand-in for netDxf.Entities (not served): the entities DxfDocument writes and reads; see ../Vector3.cs.
using System.Collections.Generic;
using netDxf.Tables;

namespace netDxf.Entities
{
    public abstract class EntityObject
    {
        protected EntityObject()
        {
            Color = AciColor.ByLayer;
            IsVisible = true;
        }

        /// <summary>
        /// Layer stays null until DxfDocument assigns one, whereas netDxf starts each new entity on
        /// the default layer "0".
        /// </summary>
        public Layer Layer { get; set; }

        public AciColor Color { get; set; }

        public bool IsVisible { get; set; }
    }

    public class Point : EntityObject
    {
        public Point(Vector3 location)
        {
            Location = location;
        }

        public Vector3 Location { get; set; }
    }

    public class PolylineVertex
    {
        public PolylineVertex(double x, double y, double z)
        {
            Location = new Vector3(x, y, z);
        }

        public Vector3 Location { get; set; }
    }

    public class Polyline : EntityObject
    {
        public Polyline(IEnumerable<PolylineVertex> vertexes, bool isClosed)
        {
            Vertexes = new List<PolylineVertex>(vertexes);
            IsClosed = isClosed;
        }

        public List<PolylineVertex> Vertexes { get; private set; }

        public bool IsClosed { get; set; }
    }

    public class Face3d : EntityObject
    {
        public Face3d(Vector3 firstVertex, Vector3 secondVertex, Vector3 thirdVertex, Vector3 fourthVertex)
        {
            FirstVertex = firstVertex;
            SecondVertex = secondVertex;
            ThirdVertex = thirdVertex;
            FourthVertex = fourthVertex;
        }

        public Vector3 FirstVertex { get; set; }
        public Vector3 SecondVertex { get; set; }
        public Vector3 ThirdVertex { get; set; }
        public Vector3 FourthVertex { get; set; }
    }
}
