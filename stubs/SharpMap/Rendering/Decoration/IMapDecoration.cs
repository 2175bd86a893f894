// Stand-in for SharpMap.Rendering.Decoration (not served): things drawn over the map; see ../../Map.cs.
using System.Drawing;

namespace SharpMap.Rendering.Decoration
{
    public interface IMapDecoration
    {
        void Render(Graphics g, Map map);
    }
}
