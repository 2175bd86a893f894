using System;
using System.Collections.Generic;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// A node of the layer selector's tree as stored in its settings: name, check state, the
    /// layer function (Fkt) with its data as text (Fkt2, of type Fkt2Type), image indices and the
    /// child nodes.
    /// </summary>
    [Serializable]
    public class GroupNodeInfo
    {
        public string Name { get; set; }

        public bool Checked { get; set; }

        public int Type { get; set; }

        public int Fkt { get; set; }

        public string Fkt2 { get; set; }

        public string Fkt2Type { get; set; }

        public int IIdx { get; set; }

        public int SIdx { get; set; }

        public List<GroupNodeInfo> Children { get; set; } = new List<GroupNodeInfo>();
    }
}
