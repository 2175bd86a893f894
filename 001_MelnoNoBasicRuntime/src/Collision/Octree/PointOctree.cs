/*
 * Builds a point octree over a 3D point cloud, answers ray queries against its leaves, and saves
 * or loads the tree in a compact binary form. Build finds a cube around the input points, creates
 * a root node and pushes all points into it. A leaf collects points in a build list until it holds
 * too many; then SplitChildren creates eight child nodes and redistributes the points among them.
 * Finish runs once after the points are added: it shifts every box and point by the position
 * offset, turns the build lists into fixed arrays and prunes empty children. Save writes the
 * points in depth-first order with a per-node record of point count and child bits, and Load
 * rebuilds the same shape from those records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Pointcloud;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using Shared.Interfaces;
using SlimMath;

namespace MelnoNo.BasicRuntime.Collision.Octree
{
    /// <summary>
    /// Octree
    /// </summary>
    public class PointOctree : IDisposable
    {
        #region const

        /// <summary>
        /// Padding. The root box extends this far beyond half the point extent, and each child box
        /// from GetChildBoxes reaches 2 * delta past its cell on the maximum side, so neighbouring
        /// child boxes overlap by that amount.
        /// </summary>
        protected const float delta = 0.005f;

        #endregion

        #region fields

        /// <summary>
        /// Stored as given; no other member here reads it.
        /// </summary>
        public readonly Shared.CCF3.GlobalSquareIdx Index;

        /// <summary>
        /// Added to every point and box in Finish and Load, and subtracted again in Save, so built
        /// nodes hold shifted coordinates while files hold unshifted ones. Build inserts the raw
        /// coordinates, so split decisions use unshifted values.
        /// </summary>
        protected readonly Vector3 _vecPositionOffset;

        /// <summary>
        /// Top node. Each Build and each Load replaces it, and Dispose sets it to null.
        /// </summary>
        protected Node root;

        /// <summary>
        /// A leaf splits once its build list holds more than this many points, if the depth and
        /// size limits allow it.
        /// </summary>
        public readonly int _iMaxPointsPerNode;
        /// <summary>
        /// A node at depth d can split only while d + 1 is below this value; with int.MaxValue,
        /// only fMinSize limits the depth.
        /// </summary>
        public readonly int iMaxNodeDepth;
        /// <summary>
        /// A node splits only when half its _fSize is at least this value.
        /// </summary>
        public readonly float fMinSize;

        /// <summary>
        /// Deepest node depth seen by Finish after Build; Load only raises it and never resets it.
        /// </summary>
        public int Depth { get; protected set;}

        /// <summary>
        /// Number of leaves counted by Finish after Build; Load adds one for each node that carries
        /// points, without resetting it first.
        /// </summary>
        public int LeafCount { get; protected set; }

        #endregion

        #region inner classes

        /// <summary>
        /// One cell of the tree. While building, it holds points in PointsBuild; after Finish, a
        /// leaf holds them in Points and Tags, and an inner node holds only children.
        /// </summary>
        protected class Node
        {
            #region fields

            /// <summary>
            /// The owning tree, not the parent node. Its limits decide splitting, and its
            /// CreateNewNode makes the children.
            /// </summary>
            public readonly PointOctree Parent;

            //Größe KANTENLÄNGE des eigentlichen Octreeknotens  (Wer die Größe eines einzelnen "Knotens" wissen will muss * 0.5)
            public readonly float _fSize;
            /// <summary>
            /// The root has depth 0; each child is one deeper.
            /// </summary>
            public readonly int iDepth;

            /// <summary>
            /// Points gathered while building. Set to null once they move to the children in
            /// SplitChildren or into arrays in Finish.
            /// </summary>
            protected List<TaggedObject<IVector3, object>> PointsBuild;

            /// <summary>
            /// Final points with the position offset applied, filled by Finish or Load.
            /// </summary>
            public Vector3[] Points;
            /// <summary>
            /// Parallel to Points. It is null when no point had a tag (Finish) or when Load got no
            /// ReadTag; entries for untagged points stay null.
            /// </summary>
            public object[] Tags;

            /// <summary>
            /// Eight slots indexed x + 2 * z + 4 * y. Each axis bit is 1 when the point lies above
            /// the cell centre on that axis, which matches NodePosition and the order of
            /// GetChildBoxes. Finish sets empty slots to null, so callers must skip null entries.
            /// </summary>
            public Node[] children = null;

            #endregion

            #region properties

            /// <summary>
            /// Sphere around the octree box, centred at the box middle with a radius of half the
            /// box diagonal. For a box from (0,0,0) to (2,2,2), the centre is (1,1,1) and the
            /// radius is sqrt(3), about 1.73.
            /// </summary>
            public BoundingSphere Sphere
            {
                get
                {
                    Vector3 half = (OctBox.Maximum - OctBox.Minimum) * 0.5f;
                    return new BoundingSphere(OctBox.Minimum + half, half.Length);
                }
            }

            public bool IsLeaf => children == null;
            /// <summary>
            /// True for any node without final points or children, so a node still holding
            /// PointsBuild also counts as empty.
            /// </summary>
            public bool IsEmpty => Points == null && children == null;

            /// <summary>
            /// Counts only finished points, so it returns 0 during building.
            /// </summary>
            public int NodePointCount
            {
                get
                {
                    if (Points == null)
                        return 0;
                    return Points.Length;
                }
            }

            /// <summary>
            /// Number of points routed through this node, including all descendants. The Add
            /// methods raise it before splitting or forwarding, and LoadTraverse adds the
            /// children's totals.
            /// </summary>
            public uint TotalPointCount { set; get; }

            //Die Box des OCTREE-Knotens 
            public BoundingBox OctBox { protected set; get; }

            /// <summary>
            /// Tight box around the node's own finished points, set by Finish. A node without
            /// points keeps the default box.
            /// </summary>
            public BoundingBox PointBoundingBox { protected set; get; }

            /// <summary>
            /// Like NodePointCount, but before Finish it counts the build list.
            /// </summary>
            public int PointsOnNode
            {
                get
                {
                    if (Points == null)
                    {
                        return PointsBuild == null ? 0 : PointsBuild.Count;
                    }
                    return Points.Length;
                }
            }

            #endregion

            #region constructor

            /// <summary>
            /// Each node created raises the static TotalNodeCount, including children that Finish
            /// later prunes.
            /// </summary>
            public Node(PointOctree Parent, int iDepth, float fSize, BoundingBox box)
            {
                TotalNodeCount++;

                this.Parent = Parent;
                this.iDepth = iDepth;
                this._fSize = fSize;
                this.OctBox = box;
            }

            #endregion

            #region methods

            public override string ToString()
            {
                return iDepth + "| " + (IsLeaf ? "Leaf " + PointsOnNode : "Node " + TotalPointCount);
            }

            /// <summary>
            /// Recursively completes a node after building. It tracks the deepest depth and the
            /// number of leaves, shifts the octree box by the offset, and copies the build list
            /// into shifted Points, Tags and a tight PointBoundingBox before freeing the list. A
            /// child that got no points during a split has neither a build list nor children, so
            /// its slot is set to null before it is visited and it is not counted as a leaf. The
            /// root counts as a leaf even when it holds no points.
            /// </summary>
            public void Finish(Vector3 offset, ref int maxDepth, ref int leafCount)
            {
                if (iDepth > maxDepth)
                    maxDepth = iDepth;
                if (IsLeaf)
                    leafCount++;
                OctBox = new BoundingBox(offset + OctBox.Minimum, offset + OctBox.Maximum);
                if (PointsBuild != null)
                {
                    // Both corners start inverted, so the first point sets them.
                    Vector3 VecMin = new Vector3(Single.MaxValue);
                    Vector3 VecMax = new Vector3(Single.MinValue);
                    Points = new Vector3[PointsBuild.Count];
                    for (int i = 0; i < PointsBuild.Count; i++)
                    {
                        if (PointsBuild[i].Tag != null)
                        {
                            // Allocated at full length on the first non-null tag, so indices stay
                            // aligned with Points.
                            if (Tags == null)
                                Tags = new object[PointsBuild.Count];
                            Tags[i] = PointsBuild[i].Tag;
                        }

                        Vector3 vec = PointsBuild[i].Obj.XNAVector;
                          
                        Points[i] = vec+ offset;

                        if (Points[i].X < VecMin.X)
                            VecMin.X = Points[i].X;
                        if (Points[i].Y < VecMin.Y)
                            VecMin.Y = Points[i].Y;
                        if (Points[i].Z < VecMin.Z)
                            VecMin.Z = Points[i].Z;

                        if (Points[i].X > VecMax.X)
                            VecMax.X = Points[i].X;
                        if (Points[i].Y > VecMax.Y)
                            VecMax.Y = Points[i].Y;
                        if (Points[i].Z > VecMax.Z)
                            VecMax.Z = Points[i].Z;
                    }
                    PointBoundingBox = new BoundingBox(VecMin, VecMax);
                    PointsBuild = null;
                }
                if (children != null)
                {
                    for (int i = 0; i < children.Length; i++)
                    {
                        Node child = children[i];
                        if (child == null)
                            continue;

                        // Checked before recursion, because the child still holds PointsBuild
                        // until its own Finish runs.
                        if (child.PointsBuild == null && child.children == null)
                        {
                            children[i] = null;
                            continue;
                        }
                        child.Finish(offset, ref maxDepth, ref leafCount);
                    }
                }
            }

            /// <summary>
            /// Visits leaves depth first in child index order, entering only children whose octree
            /// box the ray hits. When the callback returns true, the walk stops and true is passed
            /// back up. The node itself is not tested here, so the caller must check the root.
            /// </summary>
            public bool TraverseLeafs(Ray ray, OnVisitLeafInternal delOnVisitLeaf)
            {
                if (IsLeaf)
                {
                    if (delOnVisitLeaf(this, this.Points, this.Tags))
                        return true;
                }
                else
                {
                    foreach (Node node in children)
                    {
                        if (node == null)
                            continue;
                        if (node.OctBox.Intersects(ref ray) && node.TraverseLeafs(ray, delOnVisitLeaf))
                            return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Same walk without a ray test: each leaf is visited until the callback returns true.
            /// </summary>
            public bool TraverseLeafs(OnVisitLeafInternal delOnVisitLeaf)
            {
                if (IsLeaf)
                {
                    if (delOnVisitLeaf(this, this.Points, this.Tags))
                        return true;
                }
                else
                {
                    foreach (Node node in children)
                    {
                        if (node == null)
                            continue;
                        if (node.TraverseLeafs(delOnVisitLeaf))
                            return true;
                    }
                }


                return false;
            }

            /// <summary>
            /// Adds untagged points, wrapping each in a TaggedObject with a null tag, then splits
            /// when the node exceeds the limits, using the same test as NeedsSplit. Points go into
            /// the build list whether or not the node already has children; Build calls it on a
            /// fresh root.
            /// </summary>
            public void Add(IVector3[] points)
            {
                TotalPointCount += (uint)points.Length;
                if (PointsBuild == null)
                {
                    PointsBuild = new List<TaggedObject<IVector3, object>>(points.Length);
                    for (int i = 0; i < points.Length; i++)
                    {
                        PointsBuild.Add(new TaggedObject<IVector3, object>(points[i], null));
                    }


                }
                else
                {
                    for (int i = 0; i < points.Length; i++)
                    {
                        PointsBuild.Add(new TaggedObject<IVector3, object>(points[i], null));
                    }
                }

                if ((PointsBuild?.Count ?? 0) > Parent._iMaxPointsPerNode && iDepth+1 < Parent.iMaxNodeDepth && _fSize / 2 >= Parent.fMinSize)
                {
                    SplitChildren();
                }
              
            }

            /// <summary>
            /// Tagged counterpart of the array overload. When the node has no build list yet, the
            /// given list itself becomes the build list, so the caller's list is shared, not
            /// copied, until the node splits or finishes.
            /// </summary>
            public void Add(List<TaggedObject<IVector3, object>> points)
            {
                this.TotalPointCount += (uint)points.Count;
                if (PointsBuild == null)
                {
                    PointsBuild = points;
                }
                else
                {
                    PointsBuild.AddRange(points);
                }
                if (NeedsSplit())
                    SplitChildren();
            }

            /// <summary>
            /// Split test. With the default limits (1000 points, unlimited depth, 0.2 minimum
            /// size), a node of size 0.5 with 1001 points splits because 0.25 &gt;= 0.2, while one
            /// of size 0.3 keeps all its points because 0.15 &lt; 0.2. PointsBuild must not be null
            /// here.
            /// </summary>
            protected virtual bool NeedsSplit()
            {
                return PointsBuild.Count > Parent._iMaxPointsPerNode && iDepth + 1 < Parent.iMaxNodeDepth && _fSize / 2 >= Parent.fMinSize;
            }

            /// <summary>
            /// Inserts one point. A leaf stores it and may split; an inner node picks the child
            /// octant and recurses. Points on a centre plane go to the lower octant because of the
            /// &lt;= test.
            /// </summary>
            protected void Add(IVector3 v, int capacity)
            {
                TotalPointCount++;
                if (IsLeaf)
                {
                    if (PointsBuild == null)
                    {
                        PointsBuild = new List<TaggedObject<IVector3, object>>();
                        PointsBuild.Add(new TaggedObject<IVector3, object>(v, null));

                    }
                    else
                    {
                        PointsBuild.Add(new TaggedObject<IVector3, object>(v, null));
                    }
                   

                    if ((PointsBuild?.Count ?? 0) > Parent._iMaxPointsPerNode && iDepth + 1 < Parent.iMaxNodeDepth && _fSize / 2 >= Parent.fMinSize)
                    {
                        SplitChildren();
                    }
                }
                else
                {
                    Vector3 half = OctBox.Minimum + (OctBox.Maximum - OctBox.Minimum) * 0.5f;
                    int x = v.X <= half.X ? 0 : 1;
                    int z = v.Z <= half.Z ? 0 : 1;
                    int y = v.Y <= half.Y ? 0 : 1;
                    // Example: a point above the centre in X and Y but not in Z gives x=1, z=0,
                    // y=1, so i = 1 + 0 + 4 = 5, which is UpperFrontRight.
                    int i = x + 2 * z + 4 * y;
                    children[i].Add(v, capacity);
                }
            }

            /// <summary>
            /// Same as the IVector3 overload, but keeps the point's tag.
            /// </summary>
            protected void Add(TaggedObject<IVector3, object> v, int capacity)
            {
                TotalPointCount++;
                if (IsLeaf)
                {
                    if (PointsBuild == null)
                    {
                        PointsBuild = new List<TaggedObject<IVector3, object>>();
                        PointsBuild.Add(v);
                    }
                    else
                    {
                        PointsBuild.Add(v);
                    }
                    if (NeedsSplit())
                        SplitChildren();
                }
                else
                {
                    Vector3 half = OctBox.Minimum + (OctBox.Maximum - OctBox.Minimum) * 0.5f;
                    int x = v.Obj.X <= half.X ? 0 : 1;
                    int z = v.Obj.Z <= half.Z ? 0 : 1;
                    int y = v.Obj.Y <= half.Y ? 0 : 1;
                    int i = x + 2 * z + 4 * y;
                    children[i].Add(v, capacity);
                }
            }

            /// <summary>
            /// Bulk insert. A leaf takes the list (adopting it when it has none) and may split. An
            /// inner node sorts the points into eight octant lists, clears the given list and
            /// forwards each non-empty list to its child.
            /// </summary>
            protected void Add(List<TaggedObject<IVector3, object>> list, int capacity)
            {
                this.TotalPointCount += (uint)list.Count;
                if (IsLeaf)
                {
                    if (PointsBuild == null)
                        PointsBuild = list;
                    else
                        PointsBuild.AddRange(list);
                    if (NeedsSplit())
                        SplitChildren();
                    return;
                }

                //split up points into children
                List<TaggedObject<IVector3, object>>[] lists = new List<TaggedObject<IVector3, object>>[8];
                for (int i = 0; i < 8; i++)
                    lists[i] = new List<TaggedObject<IVector3, object>>();

                Vector3 half = OctBox.Minimum + (OctBox.Maximum - OctBox.Minimum) * 0.5f;

                foreach (TaggedObject<IVector3, object> v in list)
                {
                    int x = v.Obj.X <= half.X ? 0 : 1;
                    int z = v.Obj.Z <= half.Z ? 0 : 1;
                    int y = v.Obj.Y <= half.Y ? 0 : 1;
                    int i = x + 2 * z + 4 * y;
                    lists[i].Add(v);
                }
                // The points now live in the octant lists, so the source list is emptied and its
                // storage released.
                list.Clear();
                list.TrimExcess();
                for (int i = 0; i < 8; i++)
                {
                    if (lists[i].Count > 0)
                        children[i].Add(lists[i], capacity);
                }

            }

           
            /// <summary>
            /// Turns a leaf into an inner node. It creates all eight children at half the size with
            /// the boxes from GetChildBoxes, sorts the build list into octants around the cell
            /// centre, drops the build list and hands each non-empty octant list to its child,
            /// which may split again. Children that get no points stay empty until Finish prunes
            /// them. The capacity passed down is count / 16 with a floor of 4: 1001 points give 62,
            /// and 50 points give 4.
            /// </summary>
            protected void SplitChildren()
            {
                children = new Node[8];
                float size = _fSize / 2;
                BoundingBox[] childbbox = Parent.GetChildBoxes(OctBox.Minimum, size);
                for (int i = 0; i < 8; i++)
                {
                    children[i] = Parent.CreateNewNode(iDepth + 1, size,childbbox[i]);
                }

                int childCapacity = (PointsBuild.Count / 16);
                if (childCapacity < 4)
                    childCapacity = 4;
                Vector3 half = OctBox.Minimum + (OctBox.Maximum - OctBox.Minimum) * 0.5f;

               

                int i2 = 0;
                List<TaggedObject<IVector3, object>>[] lists = new List<TaggedObject<IVector3, object>>[8];
                for (int i = 0; i < 8; i++)
                    lists[i] = new List<TaggedObject<IVector3, object>>();
                foreach (TaggedObject<IVector3, object> v in PointsBuild)
                {
                    int x = v.Obj.X <= half.X ? 0 : 1;
                    int z = v.Obj.Z <= half.Z ? 0 : 1;
                    int y = v.Obj.Y <= half.Y ? 0 : 1;
                    int i = x + 2 * z + 4 * y;
                    lists[i].Add(v);
                    i2++;
                }

              
                // Cleared before the children are filled, so the points from here on live only in
                // the children.
                PointsBuild = null;

                for (int i = 0; i < 8; i++)
                {
                    if (lists[i].Count > 0)
                        children[i].Add(lists[i], childCapacity);
                }
            }
            #endregion


        }

     

        /// <summary>
        /// Internal leaf visitor that also receives the node, so callers can read its boxes.
        /// Returning true stops the traversal.
        /// </summary>
        protected delegate bool OnVisitLeafInternal(Node node, Vector3[] points, object[] tags);
        public delegate bool OnVisitLeaf(Vector3[] points);
        public delegate bool OnVisitTaggedLeaf(Vector3[] points, object[] tags);
        /// <summary>
        /// Reads one point's tag and returns the number of bytes it consumed; LoadTraverse skips
        /// the rest of that point's tag bytes.
        /// </summary>
        public delegate int ReadTag(BinaryReader r, out object tag);
        /// <summary>
        /// Writes one point's tag after its coordinates and receives null for untagged points.
        /// </summary>
        public delegate void SaveTagCallback(BinaryWriter writer, object o);
        #endregion


        /// <summary>
        /// Names the child slots. Each value equals x + 2 * z + 4 * y, where Upper stands for y,
        /// Back for z and Right for x.
        /// </summary>
        internal enum NodePosition
        {
            ROOT = -1,
            LowerFrontLeft = 0,
            LowerFrontRight = 1,
            LowerBackLeft = 2,
            LowerBackRight = 3,

            UpperFrontLeft = 4,
            UpperFrontRight = 5,
            UpperBackLeft = 6,
            UpperBackRight = 7,
        }

        /// <summary>
        /// Shared by all trees. Each Build resets it to 0 and every Node constructor raises it, so
        /// after a Build it holds the number of nodes that build created. Load does not reset it.
        /// </summary>
        public static int TotalNodeCount;

        #region constructor

        /// <summary>
        /// Defaults: 1000 points per node, no depth limit and a minimum node size of 0.2.
        /// </summary>
        public PointOctree(Shared.CCF3.GlobalSquareIdx index, Vector3 positionoffset) : this(index, positionoffset, 1000, int.MaxValue, 0.2f)
        {
        }

     
        public PointOctree(Shared.CCF3.GlobalSquareIdx index, Vector3 positionoffset, int iMaxPointsPerNodePerNode, int iMaxNodeDepth, float fMinSize)
        {
            this.Index = index;
            this._vecPositionOffset = positionoffset;
            this._iMaxPointsPerNode = iMaxPointsPerNodePerNode;
            this.iMaxNodeDepth = iMaxNodeDepth;
            this.fMinSize = fMinSize;
           
        }

        #endregion

        #region build

        /// <summary>
        /// Builds the tree from untagged points. The fold keeps the per-axis maximum in VecMin and
        /// the minimum in VecMax; these are then passed in swapped order, so the box is correct.
        /// Unlike the list overload, this one creates the root directly and does not call
        /// CorrectRectSize.
        /// </summary>
        public void Build(IVector3[] points)
        {
            PointOctree.TotalNodeCount = 0;

            //Bounding Box für die Punkte berechnen
            Vector3 VecMin = new Vector3(Single.MinValue);
            Vector3 VecMax = new Vector3(Single.MaxValue);

            foreach (IVector3 vec in points)
            {
                VecMin = Vector3.Max(VecMin, vec.XNAVector);
                VecMax = Vector3.Min(VecMax, vec.XNAVector);
            }
            BoundingBox box = new BoundingBox(VecMax, VecMin);

            // Extent per axis, taken as 0 when it is not larger than 1e-6.
            float dx = Math.Abs(box.Maximum.X - box.Minimum.X) > 1e-6 && box.Maximum.X > box.Minimum.X ? box.Maximum.X - box.Minimum.X : 0;
            float dy = Math.Abs(box.Maximum.Y - box.Minimum.Y) > 1e-6 && box.Maximum.Y > box.Minimum.Y ? box.Maximum.Y - box.Minimum.Y : 0;
            float dz = Math.Abs(box.Maximum.Z - box.Minimum.Z) > 1e-6 && box.Maximum.Z > box.Minimum.Z ? box.Maximum.Z - box.Minimum.Z : 0;

            // The root is a cube sized on the largest extent. Example: points spanning 4 in X, 2
            // in Y and 1 in Z give size 4 and halfsize 2.005, so the cube has an edge of 4.01
            // around the box centre.
            float size = Math.Max(dx, dy);
            size = Math.Max(size, dz);

            float halfsize = delta + size / 2;
            Vector3 center = box.Minimum + (box.Maximum - box.Minimum) * 0.5f;
            Vector3 halfsizevec = new Vector3(halfsize);
            BoundingBox octBox = new BoundingBox(center - halfsizevec, center + halfsizevec);

            // _fSize is size + delta / 2 (4.0025 in the example), while the box edge is size + 2 *
            // delta. The split size test and all child sizes derive from _fSize.
            root = new Node(this, 0, size + delta / 2, octBox);
            //Punkte in die Liste hinzufügen
            root.Add(points);
            //Post Build

            int maxDepth = 0;
            int leafcount = 0;
            // Applies the offset and converts the build lists; until this runs, the tree has no
            // Points arrays to query.
            root.Finish(_vecPositionOffset, ref maxDepth, ref leafcount);
            Depth = maxDepth;
            LeafCount = leafcount;
        }

        /// <summary>
        /// Hook to adjust the root size before the root box is made; here it returns the value
        /// unchanged. Only the list overload of Build calls it.
        /// </summary>
        protected virtual float CorrectRectSize(float fMinRectSize)
        {
            return fMinRectSize;
        }

        /// <summary>
        /// Builds the tree from tagged points, using the same cube sizing as the array overload,
        /// but after CorrectRectSize and with the root made by CreateNewNode. The given list
        /// becomes the root's build list, so it must not change while Build runs.
        /// </summary>
        public void Build(List<TaggedObject<IVector3, object>> points)
        {
            PointOctree.TotalNodeCount = 0;

            //Bounding Box für die Punkte berechnen
            Vector3 VecMin = new Vector3(Single.MaxValue);
            Vector3 VecMax = new Vector3(Single.MinValue);

            foreach (TaggedObject<IVector3, object> to in points)
            {
                if (to.Obj.X < VecMin.X)
                    VecMin.X = to.Obj.X;
                if (to.Obj.Y < VecMin.Y)
                    VecMin.Y = to.Obj.Y;
                if (to.Obj.Z < VecMin.Z)
                    VecMin.Z = to.Obj.Z;
                if (to.Obj.X > VecMax.X)
                    VecMax.X = to.Obj.X;
                if (to.Obj.Y > VecMax.Y)
                    VecMax.Y = to.Obj.Y;
                if (to.Obj.Z > VecMax.Z)
                    VecMax.Z = to.Obj.Z;

            }

            BoundingBox box = new BoundingBox(VecMin, VecMax);

            float dx = Math.Abs(box.Maximum.X - box.Minimum.X) > 1e-6 && box.Maximum.X > box.Minimum.X ? box.Maximum.X - box.Minimum.X : 0;
            float dy = Math.Abs(box.Maximum.Y - box.Minimum.Y) > 1e-6 && box.Maximum.Y > box.Minimum.Y ? box.Maximum.Y - box.Minimum.Y : 0;
            float dz = Math.Abs(box.Maximum.Z - box.Minimum.Z) > 1e-6 && box.Maximum.Z > box.Minimum.Z ? box.Maximum.Z - box.Minimum.Z : 0;

            float size = Math.Max(dx, dy);
            size = Math.Max(size, dz);


            size = CorrectRectSize(size);

            float halfsize = delta + size / 2;
            Vector3 center = box.Minimum + (box.Maximum - box.Minimum)*0.5f;
            Vector3 halfsizevec = new Vector3(halfsize);
            BoundingBox octBox = new BoundingBox(center- halfsizevec, center + halfsizevec);

            root = CreateNewNode(0, size + delta / 2, octBox);
            //Punkte in die Liste hinzufügen
            root.Add(points);
            //Post Build

            int maxDepth = 0;
            int leafcount = 0;
            root.Finish(_vecPositionOffset, ref maxDepth, ref leafcount);
            Depth = maxDepth;
            LeafCount = leafcount;
        }

        /// <summary>
        /// Writes all finished points to a new file and returns the tree layout that Load needs.
        /// The file holds only point records; the node structure exists only in the returned info.
        /// </summary>
        public OctreeInfo Save(string fileName, SaveTagCallback delSaveTagCallback)
        {
            OctreeInfo info = new OctreeInfo();
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                BinaryWriter bw = new BinaryWriter(fs);

                //Die eigentlichen Punkte schreiben, die Infos um den baum wegspeichern
                List<OctreeInfo.NodeInfo> nodeInformation = new List<OctreeInfo.NodeInfo>();
                // Pre-order: a node's points and its NodeInfo come before those of its children,
                // and LoadTraverse relies on this order.
                SaveTraverse(nodeInformation, root, bw, delSaveTagCallback);
                info.NodeCount = nodeInformation.Count;
                info.Nodes = nodeInformation.ToArray();
                // Root _fSize; Load derives each child size by halving it.
                info.RootSize = this.root._fSize;
                // Points and boxes are stored without the position offset, as point cloud files
                // hold them; Load adds the offset again.
                info.OctBoxMinX = root.OctBox.Minimum.X - _vecPositionOffset.X;
                info.OctBoxMinY = root.OctBox.Minimum.Y - _vecPositionOffset.Y;
                info.OctBoxMinZ = root.OctBox.Minimum.Z - _vecPositionOffset.Z;
                info.OctBoxMaxX = root.OctBox.Maximum.X - _vecPositionOffset.X;
                info.OctBoxMaxY = root.OctBox.Maximum.Y - _vecPositionOffset.Y;
                info.OctBoxMaxZ = root.OctBox.Maximum.Z - _vecPositionOffset.Z;

            }
            return info;
        }

        /// <summary>
        /// Factory for every non-root node and for the root in Load and in the list overload of
        /// Build. Subclasses can return derived nodes.
        /// </summary>
        protected virtual Node CreateNewNode(int iDepth, float fSize, BoundingBox box)
        {
            return new Node(this,iDepth, fSize, box);
        }

        /// <summary>
        /// Depth-first writer. Each record is three floats with the offset removed, followed by the
        /// tag bytes when a callback is given. The NodeInfo is added to the list before the
        /// children are visited, so the list is in pre-order. ChildBits has bit i set for each
        /// non-null child slot i; for example, children in slots 0 and 5 give 0b00100001 = 33.
        /// </summary>
        protected void SaveTraverse(List<OctreeInfo.NodeInfo> listNodes, Node node, BinaryWriter w, SaveTagCallback delSaveTagCallback)
        {
            if (node.NodePointCount > 0)
            {
                //alle daten dieses knotens schreiben
                for (int i = 0; i < node.Points.Length; i++)
                {
                    w.Write(node.Points[i].X - _vecPositionOffset.X);
                    w.Write(node.Points[i].Y - _vecPositionOffset.Y);
                    w.Write(node.Points[i].Z - _vecPositionOffset.Z);
                    // Tags are written only if a callback is given. Points without a tag pass null
                    // to the callback.
                    if (delSaveTagCallback != null)
                    {
                        delSaveTagCallback(w, node.Tags != null ? node.Tags[i] : null);
                    }
                }
            }


            OctreeInfo.NodeInfo ni = new OctreeInfo.NodeInfo();
            listNodes.Add(ni);
            ni.PointCount = node.NodePointCount;
            ni.ChildBits = 0;
            if (node.children != null)
            {
                for (int i = 0; i < 8; i++)
                {
                    if (node.children[i] == null)
                        continue;
                    ni.ChildBits |= (byte)(1 << i);
                    SaveTraverse(listNodes, node.children[i], w, delSaveTagCallback);
                }
            }
        }

        #endregion

        /// <summary>
        /// Recreates the tree from a file written by Save and the info it returned, adding the
        /// position offset back to the points. Unlike Build, it sets Points and Tags directly and
        /// does not run Finish.
        /// </summary>
        public void Load(string fileName, OctreeInfo info, ReadTag readTag)
        {
            using (Stream s = Shared.MemoryMapping.FileStreamFactory.GetNewFileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                BinaryReader r = new BinaryReader(s);
                BoundingBox box = new BoundingBox(new Vector3(info.OctBoxMinX, info.OctBoxMinY, info.OctBoxMinZ) + _vecPositionOffset,
                    new Vector3(info.OctBoxMaxX, info.OctBoxMaxY, info.OctBoxMaxZ) + _vecPositionOffset);
                root = CreateNewNode(0, info.RootSize, box);
                int nodeid = 0;
                this.LoadTraverse(root, info.Nodes, ref nodeid, r, info.TagSize, readTag);
            }
        }

        /// <summary>
        /// Same as the file overload, but reads from a byte array.
        /// </summary>
        public void Load(byte[] bytes, OctreeInfo info,  ReadTag readTag)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(bytes));
            BoundingBox box = new BoundingBox(new Vector3(info.OctBoxMinX, info.OctBoxMinY, info.OctBoxMinZ) + _vecPositionOffset,
                new Vector3(info.OctBoxMaxX, info.OctBoxMaxY, info.OctBoxMaxZ) + _vecPositionOffset);
            root = CreateNewNode(0, info.RootSize, box);
            int nodeid = 0;
            this.LoadTraverse(root, info.Nodes, ref nodeid, r, info.TagSize, readTag);
        }

        /// <summary>
        /// Reads nodes in the same pre-order in which Save wrote them. iCurNodeNr advances once per
        /// node and is shared across the recursion through ref. Each point record is 12 bytes of
        /// coordinates followed by pointInterleavingSize bytes of tag data. readTag returns how
        /// many of those bytes it read, and the rest are skipped: with 8 tag bytes and a reader
        /// that consumes 4, the stream moves ahead 4 more, and without a reader all 8 are skipped.
        /// </summary>
        protected void LoadTraverse(Node node, OctreeInfo.NodeInfo[] arrNodes, ref int iCurNodeNr, BinaryReader r, int pointInterleavingSize, ReadTag readTag)
        {
            OctreeInfo.NodeInfo nodeInfo = arrNodes[iCurNodeNr++];

            //DIESE NODE BEFÜLLEN
            if (nodeInfo.PointCount > 0)
            {

                node.Points = new Vector3[nodeInfo.PointCount];

                if (readTag != null)
                    node.Tags = new object[nodeInfo.PointCount];

                node.TotalPointCount += (uint)node.NodePointCount;
                for (int i = 0; i < nodeInfo.PointCount; i++)
                {
                  node.Points[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle())+ _vecPositionOffset;
                    int sizeLeft = pointInterleavingSize;

                    if (readTag != null)
                    {
                        object tag;
                        sizeLeft -= readTag(r, out tag);
                        node.Tags[i] = tag;
                    }
                   
                    r.BaseStream.Position += sizeLeft;
                   
                }
                this.LeafCount++;
            }

            // Child boxes come from the same GetChildBoxes call used during building, applied to
            // the already shifted box. Because the shift is uniform, this gives the same boxes as
            // building first and shifting afterwards.
            if (nodeInfo.ChildBits != 0)
            {
                float size = node._fSize / 2;
                BoundingBox[] childboxes = GetChildBoxes(node.OctBox.Minimum, size);
                for (int i = 0; i < 8; i++)
                {
                    if ((nodeInfo.ChildBits & (1 << i)) == 0)
                        continue;
                    if (node.children == null)
                        node.children = new Node[8];
                    Node child = CreateNewNode(node.iDepth + 1, size, childboxes[i]);
                    this.Depth = Math.Max(this.Depth, child.iDepth);
                    node.children[i] = child;
                    LoadTraverse(child, arrNodes, ref iCurNodeNr, r, pointInterleavingSize, readTag);
                    // Done after the child's subtree is loaded, so the totals add up from the
                    // leaves.
                    node.TotalPointCount += child.TotalPointCount;
                }
            }
        }

        #region IDisposable implementation

        /// <summary>
        /// Only drops the root; any query called afterwards dereferences null.
        /// </summary>
        public void Dispose()
        {
            root = null;
        }

        #endregion

        /// <summary>
        /// Returns the eight child boxes of a cell whose minimum corner is boxMin. Each box has an
        /// edge of size plus 2 * delta, with the padding on the maximum side. The order runs x
        /// fastest, then z, then y, which matches the index x + 2 * z + 4 * y. Example on X with
        /// boxMin 0, size 1 and delta 0.005: slot 0 spans 0 to 1.01 and slot 1 spans 1 to 2.01.
        /// </summary>
        protected BoundingBox[] GetChildBoxes(Vector3 boxMin, float size)
        {
            BoundingBox[] box = new BoundingBox[8];
            int index = 0;

            {
                float y = boxMin.Y + delta;
                for (int iYAxis = 0; iYAxis < 2; ++iYAxis)
                {
                    {
                        float z = boxMin.Z + delta;
                        for (int iZAxis = 0; iZAxis < 2; ++iZAxis)
                        {
                            {
                                float x = boxMin.X + delta;
                                for (int iXAxis = 0; iXAxis < 2; ++iXAxis)
                                {
                                    Vector3 min = new Vector3(x - delta, y - delta, z - delta);
                                    Vector3 max = new Vector3(x + size + delta, y + size + delta, z + size + delta);

                                    box[index++] = new BoundingBox(min, max);

                                    x += size;
                                }
                            }
                            z += size;
                        }
                    }
                    y += size;
                }
            }

            return box;
        }

        /// <summary>
        /// Makes one red bordered box overlay for each leaf's PointBoundingBox inside a bulk
        /// insert, which is closed even when creating an overlay throws.
        /// </summary>
        internal List<MelnoNo.BasicRuntime.Overlays.Overlay> Show(Overlays.IOverlayFactory factory)
        {
            List<MelnoNo.BasicRuntime.Overlays.Overlay> list = new List<MelnoNo.BasicRuntime.Overlays.Overlay>();
            factory.BeginBulkGridInsert();
            try
            {
                this.root.TraverseLeafs((node, points, tags) =>
                {
                    MelnoNo.BasicRuntime.Overlays.Overlay o = factory.CreateBorderedBox(new BoundingBox3D(node.PointBoundingBox.Minimum, node.PointBoundingBox.Maximum), Color.Red, Overlays.BoxGeometryCenterPosition.Center, Overlays.Overlay.OverlayKind.Stock);
                    list.Add(o);
                    // Returning false keeps the walk going, so every leaf is drawn.
                    return false;
                });
            }
            finally
            {
                factory.EndBulkGridInsert();
            }
            return list;
        }

      
       
        /// <summary>
        /// Checks the root box first, then visits each leaf whose box the ray crosses, passing only
        /// the points; the walk stops when the callback returns true.
        /// </summary>
        public void Traverse( Ray ray, OnVisitLeaf delOnVisitLeaf)
        {
            float dist;
            if (this.root.OctBox.Intersects(ref ray,out dist))
                this.root.TraverseLeafs(ray, (node, points, tags) => delOnVisitLeaf(points));
        }

        /// <summary>
        /// Visits each leaf, passing only its points, until the callback returns true.
        /// </summary>
        public void Traverse(OnVisitLeaf delOnVisitLeaf)
        {
            this.root.TraverseLeafs((node, points, tags) => delOnVisitLeaf(points));
        }


        /// <summary>
        /// Visits each leaf with its points and its tag array, which may be null, until the
        /// callback returns true.
        /// </summary>
        public void Traverse(OnVisitTaggedLeaf delOnVisitLeaf)
        {
            this.root.TraverseLeafs((node, points, tags) => delOnVisitLeaf(points,tags));
        }

        //returns distance between the line of the ray and point a
        protected static float DistanceLinePoint(ref Ray ray, ref Vector3 a)
        {
            // |cross(a - p, d)| is the distance from a to the line when d has unit length;
            // otherwise the result is scaled by the length of d.
            return Vector3.Cross(a - ray.Position, ray.Direction).Length;
        }

        private static bool IsSameDirection(Vector3 pvecOne, Vector3 pvecTwo)
        {
            // True when the angle between the vectors is below 0.1 radians, about 5.7 degrees. A
            // zero vector yields NaN, so a point exactly at the ray origin never counts.
            return ((float)Math.Acos(Vector3.Dot(pvecOne, pvecTwo) / (pvecOne.Length * pvecTwo.Length)) < 0.1f);
        }

        /// <summary>
        /// Collects each point within distance of the ray line and within 0.1 radians of the ray
        /// direction as a (line distance, point) pair, optionally filtered by isHit on the point's
        /// tag. With bOnlyPointsCloseToRayStartMatter set, leaves beyond the current closest-hit
        /// bound are skipped, and the bound tightens as hits are found. The bound is written back
        /// to fClosestHitDist only when the ray hits the root sphere.
        /// </summary>
        public void CollisionPointsWithinDistance(Ray ray, float distance,List<Pair<float, Vector3>> listPointsWithinDistance, ref float fClosestHitDist, bool bOnlyPointsCloseToRayStartMatter, FuncOut<bool, object> isHit)
        {
            
            float cpy_fClosestHitDist = fClosestHitDist;
            BoundingSphere rootSphere = this.root.Sphere;
            // Diameter of the root sphere.
            float rootDistance = rootSphere.Radius * 2;
            float distToRoot;
            if (rootSphere.Intersects(ref ray, out distToRoot))
            {
                //Früher Check, auf nur Punkte in Bezug auf die aktuelle nächste Collision
                if (bOnlyPointsCloseToRayStartMatter && distToRoot - rootDistance > cpy_fClosestHitDist)
                    return;
                this.root.TraverseLeafs(ray, (node, points, tags) =>
                {
                    BoundingSphere nodesphere = node.Sphere;
                    float distToNode;
                    bool hasHit = false;
                    if (nodesphere.Intersects(ref ray, out distToNode))
                    {
                        //Früher Check, auf nur Punkte in Bezug auf die aktuelle nächste Collision
                        if (bOnlyPointsCloseToRayStartMatter && distToNode > cpy_fClosestHitDist)
                            return false;
                        for (int i = 0; i < points.Length; i++)
                        {
                            float distToPoint = DistanceLinePoint(ref ray, ref points[i]);
                            if (distToPoint <= distance && IsSameDirection(ray.Direction, points[i] - ray.Position))
                            {
                                bool hitPoint = true;
                                // All matching points count when no filter is given or the leaf
                                // has no tags.
                                if (isHit != null && tags != null)
                                    hitPoint = isHit(tags[i]);


                                if (hitPoint)

                                {
                                    listPointsWithinDistance.Add(new Pair<float, Vector3>(distToPoint, points[i]));
                                    if (!hasHit)
                                    {
                                        if (bOnlyPointsCloseToRayStartMatter)
                                        {
                                            // Bound for this leaf, taken on its first hit:
                                            // distance from the ray origin to the sphere centre,
                                            // plus the radius, plus the search distance. Example:
                                            // a centre 10 away, radius 1 and distance 0.1 give
                                            // 11.1, so later leaves whose sphere is entered beyond
                                            // 11.1 are skipped.
                                            float curDist = (ray.Position - nodesphere.Center).Length + nodesphere.Radius + distance;
                                            if (curDist < cpy_fClosestHitDist)
                                                cpy_fClosestHitDist = curDist;
                                        }

                                        hasHit = true;
                                    }
                                }
                            }
                        }
                    }
                    // Always false, so every leaf the ray meets is checked.
                    return false;
                });
              
                fClosestHitDist = cpy_fClosestHitDist;
            }
        }

        /// <summary>
        /// Returns the first point, in traversal order, whose distance to the ray line is at most
        /// maxDistance. That point is not necessarily the nearest, and no direction test is made.
        /// vec is the zero vector when nothing is found.
        /// </summary>
        public bool CollisionAnyPointWithinDistance(Ray ray, float maxDistance, out Vector3 vec)
        {
            Vector3 result = new Vector3();
            bool success = false;
            Traverse(ray,points =>
            {
                for (int i = 0; i < points.Length; i++)
                {
                    if (DistanceLinePoint(ref ray, ref points[i]) <= maxDistance)
                    {
                        result = points[i];
                        success = true;
                        return true;
                    }
                }

                return false;
            });
            vec = result;
            return success;
        }
    }
}
