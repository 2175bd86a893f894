// Stand-in for XNA Framework 3.1's ModelMesh: Draw draws nothing (see README).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class ModelMesh
    {
        internal ModelMesh(ModelBone parentBone, IList<ModelMeshPart> meshParts)
        {
            ParentBone = parentBone;
            MeshParts = new ReadOnlyCollection<ModelMeshPart>(meshParts);
        }

        public ModelBone ParentBone { get; private set; }
        public ReadOnlyCollection<ModelMeshPart> MeshParts { get; private set; }

        /// <summary>The effects of the mesh parts, each once.</summary>
        public ReadOnlyCollection<Effect> Effects =>
            new ReadOnlyCollection<Effect>(MeshParts.Select(p => p.Effect).Where(e => e != null).Distinct().ToList());

        public void Draw() { }
    }
}
