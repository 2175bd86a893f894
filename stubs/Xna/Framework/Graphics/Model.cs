// Stand-in for XNA Framework 3.1's Model: bones and meshes; made only by a ContentManager, which in
// this stand-in reads no .xnb file (see README).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class Model
    {
        internal Model(IList<ModelBone> bones, IList<ModelMesh> meshes)
        {
            Bones = new ReadOnlyCollection<ModelBone>(bones);
            Meshes = new ReadOnlyCollection<ModelMesh>(meshes);
        }

        public ReadOnlyCollection<ModelBone> Bones { get; private set; }
        public ReadOnlyCollection<ModelMesh> Meshes { get; private set; }

        /// <summary>Each bone's transform times those of its parents.</summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            if (destinationBoneTransforms == null) throw new ArgumentNullException(nameof(destinationBoneTransforms));
            if (destinationBoneTransforms.Length < Bones.Count) throw new ArgumentOutOfRangeException(nameof(destinationBoneTransforms));
            for (int i = 0; i < Bones.Count; i++)
            {
                ModelBone bone = Bones[i];
                destinationBoneTransforms[i] = bone.Parent == null
                    ? bone.Transform
                    : bone.Transform * destinationBoneTransforms[bone.Parent.Index];
            }
        }
    }
}
