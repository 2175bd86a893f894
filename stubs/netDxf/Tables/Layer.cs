// Stand-in for netDxf.Tables.Layer (not served); see ../Vector3.cs.
namespace netDxf.Tables
{
    public class Layer
    {
        public Layer(string name)
        {
            Name = name;
            Color = new AciColor((short)7);
        }

        public string Name { get; private set; }

        public AciColor Color { get; set; }
    }
}
