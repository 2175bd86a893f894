namespace MelnoNo.BasicRuntime.Collision.Octree
{
    using System.Collections.Generic;
    using SlimMath;

    /// <summary>
    /// Octree Class for picking Triangle-Meshes.
    /// Triangles will be calculated and given back as indexes in the index buffer. (Multiply by 3 for the index in the vertex buffer.)
    /// Based on BEPU: https://github.com/bepu/bepuphysics/blob/master/BEPUphysics/Collidables/MobileCollidables/CompoundCollidables/TriangleMeshOctree.cs
    /// </summary>
    internal class TriangleOctree
        : System.IDisposable
    {
        /// <summary>
        /// Axis enumerator
        /// </summary>
        [System.Flags]
        private enum EChild
        {
            /// <summary>
            /// Axis enumerator 
            /// </summary>
            XP = 1,
            /// <summary>
            /// Axis enumerator 
            /// </summary>
            YP = 2,
            /// <summary>
            /// Axis enumerator 
            /// </summary>
            ZP = 4,

            /// <summary>
            /// Positive X-Axis, Positive Y-Axis, Positive Z-Axis. 
            /// </summary>
            PPP = XP | YP | ZP,

            /// <summary>
            /// Positive X-Axis, Positive Y-Axis, Midpoint Z-Axis. 
            /// </summary>
            PPM = XP | YP | 0 | 0,

            /// <summary>
            /// Positive X-Axis, Midpoint Y-Axis, Positive Z-Axis. 
            /// </summary>
            PMP = XP | 0 | ZP,

            /// <summary>
            /// Positive X-Axis, Midpoint Y-Axis, Midpoint Z-Axis. 
            /// </summary>
            PMM = XP | 0 | 0,

            /// <summary>
            /// Midpoint X-Axis, Positive Y-Axis, Positive Z-Axis. 
            /// </summary>
            MPP = 0 | YP | ZP,

            /// <summary>
            /// Midpoint X-Axis, Positive Y-Axis, Midpoint Z-Axis. 
            /// </summary>
            MPM = 0 | YP | 0,

            /// <summary>
            /// Midpoint X-Axis, Midpoint Y-Axis, Positive Z-Axis. 
            /// </summary>
            MMP = 0 | 0 | ZP,

            /// <summary>
            /// Midpoint X-Axis, Midpoint Y-Axis, Midpoint Z-Axis. 
            /// </summary>
            MMM = 0 | 0 | 0
        }

        /// <summary>
        /// Runtime form of a tree node, built once by BuildOctree. nodeIndices hold positions in
        /// the nodes array, so the tree can hold at most 65536 nodes before the ushort cast wraps.
        /// </summary>
        private struct Node
        {
            /// <summary>
            /// Subnodes
            /// </summary>
            public ushort[] nodeIndices;
            /// <summary>
            /// Index of Triangles
            /// </summary>
            public int[] triIndices;
            /// <summary>
            /// Bounding box of the node
            /// </summary>
            public BoundingBox box;

            /// <summary>
            /// Overrides System.Object.ToString()
            /// </summary>
            /// <returns>a readable string</returns>
            public override string ToString()
            {
                // A node that has not been filled by BuildOctree has no triangle array.
                if (this.triIndices == null)
                    return base.ToString();

                return this.triIndices.Length + " triangles";
            }
        }

        /// <summary>
        /// Stack-backed pool. GetNew creates an instance only when the stack is empty, so objects
        /// that are given back are reused, not cleared.
        /// </summary>
        private class ResourcePool<T>
        {
            Stack<T> stack = new Stack<T>();

            public ResourcePool()
            {

            }

            public void ResetResourcePool()
            {
                stack.Clear();
            }

            public int Count
            {
                get
                {
                    return stack.Count;
                }
            }

            public void GiveBack(T obj)
            {
                stack.Push(obj);
            }

            public T GetNew()
            {
                if (stack.Count == 0)
                {
                    T obj = System.Activator.CreateInstance<T>();
                    stack.Push(obj);
                }

                T obj2 = stack.Pop();

                return obj2;
            }
        }

        /// <summary>
        /// Pool of arrays that all have the length given at construction. Arrays are handed out as
        /// they were given back, and their old contents stay in them.
        /// </summary>
        private class ArrayResourcePool<T>
        {
            int arrayLength;
            Stack<T[]> stack = new Stack<T[]>();

            public ArrayResourcePool(int arrayLength)
            {
                this.arrayLength = arrayLength;
            }

            public void ResetResourcePool()
            {
                stack.Clear();
            }

            public int Count
            {
                get
                {
                    return stack.Count;
                }
            }

            public void GiveBack(T[] obj)
            {
                stack.Push(obj);
            }

            public T[] GetNew()
            {
                if (stack.Count == 0)
                {
                    T[] obj = new T[arrayLength];
                    stack.Push(obj);
                }

                T[] obj2 = stack.Pop();

                return obj2;
            }
        }

        /// <summary>
        /// Growable node used only while the tree is being built. childType holds the octant
        /// number, 0 to 7, that this node fills inside its parent.
        /// </summary>
        private class BuildNode
        {
            public readonly int Depth;
            public int childType;
            public List<int> nodeIndices = new List<int>();
            public List<int> triIndices = new List<int>();
            public BoundingBox box;

            public BuildNode(int iDepth)
            {
                this.Depth = iDepth;
            }
        }

        /// <summary>
        /// Vertex positions are addressed through the index buffers, three indices for each
        /// triangle.
        /// </summary>
        private Vector3[] positions;
        private Node[] nodes;

        /// <summary>
        /// index buffer 16 bit, internal
        /// </summary>
        internal ushort[] _arrIB16;
        /// <summary>
        /// index buffer 32 bit
        /// </summary>
        internal int[] _arrIB32;
        /// <summary>
        /// aabox for nodeIs 0
        /// </summary>
        internal BoundingBox rootNodeBox;

        /// <summary>
        /// Every pooled stack array has one slot per tree node. Each node is queued at most once
        /// per query, because it has only one parent, so the array never overflows.
        /// </summary>
        private ArrayResourcePool<ushort> nodeStackPool;

        /// <summary>
        /// Triangle Count
        /// </summary>
        public int TriangleCount { get; set; }
        /// <summary>
        /// Bounding box of the root node
        /// </summary>
        public BoundingBox RootNodeBox
        {
            get
            {
                return this.rootNodeBox;
            }
        }

        /// <summary>
        /// Releases the vertex and index arrays and the tree
        /// </summary>
        public void Dispose()
        {
            this.Clear();
        }

        /// <summary>
        /// Clear all vertex and index arrays (because maybe the buffers are 'new created' else
        /// </summary>
        public void Clear()
        {
            this.positions = null;
            this._arrIB16 = null;
            this._arrIB32 = null;
            this.nodes = null;
            // The pool is null until BuildOctree has run.
            if (this.nodeStackPool != null)
                this.nodeStackPool.ResetResourcePool();
        }

        /// <summary>
        /// Sets the triangles from positions & indices
        /// </summary>
        /// <param name="positions">vertices</param>
        /// <param name="arrIB16">index buffer 16 Bit, internal</param>
        /// <param name="arrIB32">index buffer 32 Bit</param>
        public void SetTriangles(Vector3[] positions, ushort[] arrIB16, int[] arrIB32)
        {
            this.positions = positions;
            this._arrIB16 = arrIB16;
            this._arrIB32 = arrIB32;
            // The 16-bit buffer wins when both are given. The mesh is read as a triangle list, so
            // for example 30 indices give 10 triangles, and any 1 or 2 leftover indices are
            // ignored.
            this.TriangleCount = this._arrIB16 != null ? _arrIB16.Length / 3 : _arrIB32.Length / 3; // see https://docs.microsoft.com/en-us/windows/desktop/direct3d10/d3d10-graphics-programming-guide-rendering, and https://gamedev.stackexchange.com/questions/155675/what-are-exact-definition-and-differences-between-primitive-topology-and-primiti
        }

        /// <summary>
        /// Builds the tree with the specified minimum box size and maximum depth
        /// </summary>
        /// <param name="minimumBoxSize">The minimum size of node boxes.</param>
        /// <param name="maxDepth">The maximum depth of subdivisions.</param>
        public void BuildOctree(float minimumBoxSize, int maxDepth)
        {
            // Pass 1 finds each triangle's axis-aligned bounds and their union. With no triangles
            // the root box stays inverted, from +infinity to -infinity.
            BoundingBox[] aabb = new BoundingBox[this.TriangleCount];
            
            rootNodeBox = new BoundingBox(new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity), new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity));
            for (int iTri = 0; iTri < this.TriangleCount; iTri++)
            {
                // calculate, don't use preset
                /*     c
                 *     *
                 *     |\
                 *     |  \
                 *     |    \   
                 *     |      \ 
                 *     *********
                 *    a         b
                 */

                // buildcheck
                int iIndexA = iTri * 3;
                // Triangle t uses index-buffer entries 3t, 3t+1 and 3t+2. These entries are then
                // mapped to vertex numbers.
                int iIndexB = iTri * 3 + 1;
                int iIndexC = iTri * 3 + 2;

                iIndexA = this._arrIB16 != null ? this._arrIB16[iIndexA] : this._arrIB32[iIndexA];
                iIndexB = this._arrIB16 != null ? this._arrIB16[iIndexB] : this._arrIB32[iIndexB];
                iIndexC = this._arrIB16 != null ? this._arrIB16[iIndexC] : this._arrIB32[iIndexC];

                // Min and max of the three corners, taken pairwise: first over B and C, then
                // folding in A.
                Vector3.Min(ref this.positions[iIndexB], ref this.positions[iIndexC], out aabb[iTri].Minimum);
                Vector3.Min(ref this.positions[iIndexA], ref aabb[iTri].Minimum, out aabb[iTri].Minimum);

                Vector3.Max(ref this.positions[iIndexB], ref this.positions[iIndexC], out aabb[iTri].Maximum);
                Vector3.Max(ref this.positions[iIndexA], ref aabb[iTri].Maximum, out aabb[iTri].Maximum);

                Vector3.Min(ref this.rootNodeBox.Minimum, ref aabb[iTri].Minimum, out this.rootNodeBox.Minimum);
                Vector3.Max(ref this.rootNodeBox.Maximum, ref aabb[iTri].Maximum, out this.rootNodeBox.Maximum);
            }

            // Compute the biggest box length. Since all cubes have the same side length, we just need a scalar.
            float boxSize;
            // The side of the cube is the largest extent. For example, an extent of 10 by 4 by 2
            // gives a cube of side 10 that starts at the minimum corner.
            boxSize = System.Math.Max(this.rootNodeBox.Maximum.X - this.RootNodeBox.Minimum.X, this.rootNodeBox.Maximum.Y - this.RootNodeBox.Minimum.Y);
            boxSize = System.Math.Max(boxSize, this.rootNodeBox.Maximum.Z - this.RootNodeBox.Minimum.Z);

            // Modify the root node box to conform to the cube rule
            Vector3 cubeMaximum = this.rootNodeBox.Minimum + new Vector3(boxSize);
            Vector3.Max(ref cubeMaximum, ref this.rootNodeBox.Maximum, out cubeMaximum);
            this.rootNodeBox = new BoundingBox(this.rootNodeBox.Minimum, cubeMaximum);

            // Create a temporary tree structure.
            List<BuildNode> tempNodes = new List<BuildNode>();
            tempNodes.Add(new BuildNode(0));

            tempNodes[0].box = this.rootNodeBox;


            // Add ALL triangles to the octree! Mesh can NEVER be modified, modification means update the octree
            BoundingBox[] childBoxes = new BoundingBox[8];

            for (int index = 0; index < this.TriangleCount; index++)
            {
                int currentNodeIndex = 0;
                BoundingBox currentBox = this.rootNodeBox;
                // The triangle goes down as far as the deepest octant that fully contains its
                // bounds. Triangles that straddle a split stay in the parent, so inner nodes can
                // also hold triangles.
                while (currentBox.Contains(ref aabb[index]) == ContainmentType.Contains) //Triangle in CurrentBox?
                {
                    int childTypeIndex = -1;
                    bool endSegmentation;
                    {
                        // Splitting stops once any side is smaller than minimumBoxSize, or once
                        // the child would be deeper than maxDepth. With maxDepth 0 every triangle
                        // stays in the root.
                        bool minimunBoxCheck = currentBox.Maximum.X - currentBox.Minimum.X < minimumBoxSize ||
                         currentBox.Maximum.Y - currentBox.Minimum.Y < minimumBoxSize ||
                         currentBox.Maximum.Z - currentBox.Minimum.Z < minimumBoxSize;
                        bool maximumDepthCheck = tempNodes[currentNodeIndex].Depth + 1 > maxDepth;
                        endSegmentation = minimunBoxCheck || maximumDepthCheck;
                    };
                    if (!endSegmentation)
                    {
                        // Try to create a smaller box to hold the triangle.
                        for (int i = 0; i < 8; i++)
                        {
                            // Check candidate subregions
                            this.CreateAABox(ref currentBox, (EChild)i, out childBoxes[i]);
                            // Child boxes are grown slightly by an epsilon, so they overlap a
                            // little. The first octant found, in order 0 to 7, wins.
                            if (childBoxes[i].Contains(ref aabb[index]) == ContainmentType.Contains) // Triangle in Child Zone?
                            {
                                childTypeIndex = i;
                                break; //Found box big enough to hold the triangle; there can only be one, so leave.
                            }
                        }
                    }
                    // No octant fits, or splitting has stopped: the triangle is stored in the
                    // current node.
                    if (childTypeIndex == -1) // Can the triangle be subdivided? (Contains, winding, size etc...)
                    {
                        tempNodes[currentNodeIndex].triIndices.Add(index);

                        break; //done with this triangle, break
                    }

                    // Find the index of the temporary node which we want to jump into next.
                    int nextNodeIndex = -1;
                    for (int i = 0; i < tempNodes[currentNodeIndex].nodeIndices.Count; i++)
                    {
                        // Look for an existing child with the same octant, so that each octant
                        // gets at most one node per parent.
                        if (tempNodes[tempNodes[currentNodeIndex].nodeIndices[i]].childType == childTypeIndex)
                        {
                            // At this point, either the nodeIndicesNode already existed, or we just created it in an earlier pass.
                            // Either way, we found it!
                            nextNodeIndex = i;
                            // nextNodeIndex here is a position in the parent's child list, not a
                            // tempNodes index. It is resolved in the else branch below.
                            break;
                        }
                    }

                    // check if such node of the parent does not exist
                    if(nextNodeIndex == -1)
                    {
                        // Node indices are stored as ushort, so no node is added past index 65535.
                        if (tempNodes.Count > ushort.MaxValue)
                        {
                            tempNodes[currentNodeIndex].triIndices.Add(index);
                            break;
                        }
                        // A new child node gets the next index in tempNodes. Because the root is
                        // index 0, a parent index is always lower than its children's indices.
                        BuildNode currentTempNode = tempNodes[currentNodeIndex];
                        BuildNode newTempNode = new BuildNode(currentTempNode.Depth + 1);
                        newTempNode.childType = childTypeIndex;
                        newTempNode.box = childBoxes[childTypeIndex];
                        tempNodes.Add(newTempNode);
                        nextNodeIndex = tempNodes.Count - 1;
                        currentNodeIndex = nextNodeIndex;
                        currentBox = childBoxes[childTypeIndex];
                        currentTempNode.nodeIndices.Add(nextNodeIndex);
                    }
                    else
                    {
                        currentNodeIndex = tempNodes[currentNodeIndex].nodeIndices[nextNodeIndex];
                        currentBox = childBoxes[childTypeIndex];
                    }
                }
            }

            // Now that the tree is built, create a better structure to store it in memory and use in real time.
            this.nodes = new Node[tempNodes.Count];

            // A stack of length equal to the node count is enough for a breadth-first walk, since
            // each node is enqueued at most once.
            this.nodeStackPool = new ArrayResourcePool<ushort>(tempNodes.Count);

            for (int i = 0; i < this.nodes.Length; i++)
            {
                // Copy this node's children into the node list.
                this.nodes[i].nodeIndices = new ushort[tempNodes[i].nodeIndices.Count];
                for (int j = 0; j < this.nodes[i].nodeIndices.Length; j++)
                {
                    // Node indices never exceed 65535, so this cast keeps every value.
                    this.nodes[i].nodeIndices[j] = (ushort)(tempNodes[i].nodeIndices[j]);
                }

                this.nodes[i].triIndices = new int[tempNodes[i].triIndices.Count];
                tempNodes[i].triIndices.CopyTo(this.nodes[i].triIndices);
                this.nodes[i].box = tempNodes[i].box;
            }

            tempNodes.Clear();
            tempNodes = null;
        }

        /// <summary>
        /// create an octtree with A-Box subdivision
        /// </summary>
        /// <param name="positions">vertex array</param>
        /// <param name="arrIB16">index buffer internal</param>
        /// <param name="arrIB32">index buffer 32 bit array</param>
        public TriangleOctree(Vector3[] positions, ushort[] arrIB16, int[] arrIB32)
        {
            this.SetTriangles(positions, arrIB16, arrIB32);
        }

        /// <summary>
        /// Get the child of an A-Box
        /// </summary>
        /// <param name="aabb">A-Box</param>
        /// <param name="child">index of the Sub-collision box</param>
        /// <param name="result">the collision box of the given child index for further A-Box collision</param>
        private void CreateAABox(ref BoundingBox aabb, EChild child, out BoundingBox result)
        {
            // half is half of the parent's extent, so each child is exactly one octant of the
            // parent.
            Vector3 half;
            Vector3.Subtract(ref aabb.Maximum, ref aabb.Minimum, out half);
            Vector3.Multiply(ref half, 0.5f, out half);

            Vector3 signs = Vector3.Zero;
            // Bit 1 shifts the child up by half on X, bit 2 on Y, and bit 4 on Z. The flag values
            // 1, 2 and 4 are EChild.XP, EChild.YP and EChild.ZP. Values 3, 5 and 6 are not listed
            // here, so they keep signs at zero and give the same box as MMM.
            switch (child)
            {
                case EChild.PPP:
                    signs = new Vector3(1, 1, 1);
                    break;
                case EChild.PPM:
                    signs = new Vector3(1, 1, 0);
                    break;
                case EChild.PMP:
                    signs = new Vector3(1, 0, 1);
                    break;
                case EChild.XP:
                    signs = new Vector3(1, 0, 0);
                    break;
                case EChild.MPP:
                    signs = new Vector3(0, 1, 1);
                    break;
                case EChild.YP:
                    signs = new Vector3(0, 1, 0);
                    break;
                case EChild.ZP:
                    signs = new Vector3(0, 0, 1);
                    break;
                case EChild.MMM:
                    signs = new Vector3(0, 0, 0);
                    break;
            }

            result = new BoundingBox();
            result.Minimum = new Vector3(signs.X * half.X, signs.Y * half.Y, signs.Z * half.Z);
            Vector3.Add(ref result.Minimum, ref aabb.Minimum, out result.Minimum);
            Vector3.Add(ref result.Minimum, ref half, out result.Maximum);

            // Fix floating point precision errors
            float epsilon = 1e-05f;
            Vector3 epsilonVector;
            Vector3.Multiply(ref half, epsilon, out epsilonVector);
            Vector3.Subtract(ref result.Minimum, ref epsilonVector, out result.Minimum);
            Vector3.Add(ref result.Maximum, ref epsilonVector, out result.Maximum);
        }

        /// <summary>
        /// Gets the triangles in a specified bounding box
        /// </summary>
        /// <param name="triangles">List of returned triangles.</param>
        /// <param name="testBox">Bounding box to test against.</param>
        public int GetTrianglesIntersectingtAABox(List<int> triangles, ref BoundingBox testBox)
        {
            throw new System.NotImplementedException("todo: test int GetTrianglesIntersectingtAABox(List<int> triangles, ref BoundingBox testBox)");
        }

        /// <summary>
        /// Gets the triangles hit by a ray.  Considers triangle backfaces.  Will return nothing for backface-only terrains.
        /// </summary>
        /// <param name="triangles">List of returned triangles.</param>
        /// <param name="ray">Ray to test against.</param>
        public int GetTrianglesIntersectingRay(List<int> triangles, Ray ray)
        {
            throw new System.NotImplementedException("todo: test int GetTrianglesIntersectingRay(List<int> triangles, Ray ray)");
        }

        /// <summary>
        /// Gets the closest triangle hit by a ray.  Considers triangle backfaces.  Will return nothing for backface-only terrains.
        /// <para>localTriangleIndex is in multiples of 3 such that the first vertex is at VB[(localTriangleIndex * 3)].</para>
        /// </summary>
        /// <param name="ray">Ray to test against.</param>
        public IntersectInformation Collision(Ray ray)
        {
            // Distance stays float.MaxValue when nothing is hit. Callers can use that value to
            // tell a hit from a miss.
            IntersectInformation minimumIntersectInformation;
            minimumIntersectInformation = new IntersectInformation();
            minimumIntersectInformation.Distance = float.MaxValue;

            // nodes is null until BuildOctree has run, so calling this before the build throws.
            if (nodes.Length == 0)
                return minimumIntersectInformation; // no collision info

            IntersectInformation intersectInformation;

            int currentIndex = 0; // first free position in the queue (lower)
            int freeIndex = 1;    // Next free position in the queue
            ushort[] nodeStack = this.nodeStackPool.GetNew();
            // nodeStack is used as a FIFO queue: entries are read at currentIndex and written at
            // freeIndex. The result is a breadth-first walk.
            nodeStack[0] = 0; // FIFO: Put Node[0] into the stack

            float maximumDistance = float.MaxValue;
            while (currentIndex < freeIndex)
            {
                ushort index = nodeStack[currentIndex];
                currentIndex++;

                float castRayIntersectDistanceFromTreeNode;
                // Test current node for intersections.
                BoundingBox treeNodeBox = nodes[index].box;
                // Only nodes whose box the ray hits are searched, along with their children.
                if (ray.Intersects(ref treeNodeBox, out castRayIntersectDistanceFromTreeNode))
                {                
                    bool bAnyIntersected = false;
                    for (int i = 0; i < nodes[index].triIndices.Length; i++)
                    {
                        int localTriangleIndex = nodes[index].triIndices[i];
                        
                        int iIndexA = localTriangleIndex * 3;
                        int iIndexB = localTriangleIndex * 3 + 1;
                        int iIndexC = localTriangleIndex * 3 + 2;

                        iIndexA = this._arrIB16 != null ? this._arrIB16[iIndexA] : this._arrIB32[iIndexA];
                        iIndexB = this._arrIB16 != null ? this._arrIB16[iIndexB] : this._arrIB32[iIndexB];
                        iIndexC = this._arrIB16 != null ? this._arrIB16[iIndexC] : this._arrIB32[iIndexC];

                        // Perform the test on the specific triangle, storing the result
                        bool bResult = RayTriangleCollisionDetection.CheckRayTriangleIntersection(ray, ref this.positions[iIndexA], ref this.positions[iIndexB], ref this.positions[iIndexC], out intersectInformation);


                        // Keep the closest hit. Index holds the position of the first entry in the
                        // index buffer, which is triangle times 3.
                        if (bResult && intersectInformation.Distance < minimumIntersectInformation.Distance)
                        {
                            minimumIntersectInformation = intersectInformation;
                            minimumIntersectInformation.Index = localTriangleIndex * 3;


                            // First time a hit has been found; determine the maximum raycast distance for lower node expansion
                            if (!bAnyIntersected)
                            {
                                // This is the half-extent vector, not the center. Its length is
                                // half the box diagonal.
                                Vector3 boundingBoxCenter = (treeNodeBox.Maximum - treeNodeBox.Minimum) * 0.5f;/* Point center in a cube/bounding box... compute once per node */
                                // The first hit in a node sets the pruning distance to the
                                // distance where the ray enters the box plus the full diagonal.
                                // For example, entry at 5 with half-extent (3, 4, 0) gives a limit
                                // of 5 + 10 = 15. Later nodes can reset this limit.
                                maximumDistance = castRayIntersectDistanceFromTreeNode + 2.0f * boundingBoxCenter.Length;
                                bAnyIntersected = true;
                            }
                        }
                    }                  

                    // children (lower nodes) expansion
                    for (int i = 0, childrenNodesLength = nodes[index].nodeIndices.Length; i < childrenNodesLength; i++)
                    {
                        ushort arrayIndex = nodes[index].nodeIndices[i];
                        BoundingBox childNodeBox = this.nodes[arrayIndex].box;
                        Vector3 childNodeCenter = (childNodeBox.Maximum - childNodeBox.Minimum) * 0.5f;
                        // This is a lower bound on how far the ray origin is from the child's
                        // bounding sphere: the distance to the center minus the radius. Children
                        // beyond the limit are skipped.
                        float childNodeRayDistanceWithRadius = (childNodeBox.Minimum + childNodeCenter - ray.Position).Length - childNodeCenter.Length;
                        if (childNodeRayDistanceWithRadius <= maximumDistance)
                        {
                            nodeStack[freeIndex++] = arrayIndex;
                        }
                    }
                }
            }
            // The array goes back to the pool with old entries still in it. They do no harm,
            // because only entries written during a query are ever read.
            this.nodeStackPool.GiveBack(nodeStack);

            return minimumIntersectInformation;
        }
    }
}
