/*
 * Holds axis-aligned integer rectangles on a 2D grid as min and max bounds, with Width and Depth
 * derived from them. Subtract removes r2 from r1 by testing overlap cases in a fixed order: full
 * cover, cover of one side, corners, bands through the middle, single edges, and finally the rest.
 * It builds the leftover strips with the width/height constructor. Each multi-strip result goes
 * through Union, which merges the strips into one enclosing rectangle, so Subtract returns a
 * single rectangle or null. The parameterless constructor fills the bounds with short sentinels
 * that IsValid checks, and the index-based constructor and Set read X and Y through
 * Convert.ToInt32.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.CCF3;
using SlimMath;

namespace MelnoNo.BasicRuntime.Geometry
{
    /// <summary>
    /// T is the index coordinate type, converted to int on every read; THIS is the index type that
    /// derived classes bind to a concrete type.
    /// </summary>
    public class Rectangle<T, THIS> where T : IConvertible where THIS : Shared.CCF3.IdxBase<T, THIS>
    {
        #region Subtract
        /// <summary>
        /// Branch order matters: each test runs only after all earlier ones failed, so the
        /// single-edge cases are reached only once the full-cover, side, corner and band cases are
        /// ruled out.
        /// </summary>
        internal static Rectangle<T, THIS> Subtract(Rectangle<T, THIS> r1, Rectangle<T, THIS> r2)
        {
            // Per axis, the pattern is that r2 starts at or before r1's min and overlaps it, and
            // ends at or after r1's max and overlaps it; here it holds on both axes.
            if ((r2.MinX <= r1.MinX && (r2.MinX + r2.Width) > r1.MinX) && (r2.MinX < (r1.MinX + r1.Width) && (r2.MinX + r2.Width) >= (r1.MinX + r1.Width)) && (r2.MinY <= r1.MinY && (r2.MinY + r2.Depth) > r1.MinY) && (r2.MinY < (r1.MinY + r1.Depth) && (r2.MinY + r2.Depth) >= (r1.MinY + r1.Depth)))
            {
                // r2 umschließt r1 -> NULL
                return null;
            }
            else if ((r2.MinX <= r1.MinX && (r2.MinX + r2.Width) > r1.MinX) && (r2.MinX < (r1.MinX + r1.Width) && (r2.MinX + r2.Width) >= (r1.MinX + r1.Width)) && (r2.MinY <= r1.MinY && (r2.MinY + r2.Depth) > r1.MinY))
            {
                // r1 reduziert sich um den oberen Teil  
                int oben = r2.MinY + r2.Depth;
                // Example: r1 = (0,0,10,10) and r2 = (-5,-5,20,8) give oben = 3 and i = 7, leaving
                // (0,3,10,7).
                int i = (r1.MinY + r1.Depth) - oben;

                return new Rectangle<T, THIS>(r1.MinX, oben, r1.Width, i);
            }
            else if ((r2.MinX <= r1.MinX && (r2.MinX + r2.Width) > r1.MinX) && (r2.MinX < (r1.MinX + r1.Width) && (r2.MinX + r2.Width) >= (r1.MinX + r1.Width)) && (r2.MinY < (r1.MinY + r1.Depth) && (r2.MinY + r2.Depth) >= (r1.MinY + r1.Depth)))
            {
                // r1 reduziert sich um den unteren Teil  
                return new Rectangle<T, THIS>(r1.MinX, r1.MinY, r1.Width, r2.MinY - r1.MinY);
            }
            else if ((r2.MinY <= r1.MinY && r2.MinY + r2.Depth > r1.MinY) && (r2.MinY < (r1.MinY + r1.Depth) && r2.MinY + r2.Depth >= r1.MinY + r1.Depth) && (r2.MinX <= r1.MinX && r2.MinX + r2.Width > r1.MinX))
            {
                // r1 reduziert sich um den linken Teil
                int links = r2.MinX + r2.Width;
                int i = r1.MinX + r1.Width - links;

                return new Rectangle<T, THIS>(links, r1.MinY, i, r1.Depth);
            }
            else if ((r2.MinY <= r1.MinY && r2.MinY + r2.Depth > r1.MinY) && (r2.MinY < (r1.MinY + r1.Depth) && r2.MinY + r2.Depth >= r1.MinY + r1.Depth) && (r2.MinX < (r1.MinX + r1.Width) && r2.MinX + r2.Width >= r1.MinX + r1.Width))
            {
                // r1 reduziert sich um den rechten Teil
                return new Rectangle<T, THIS>(r1.MinX, r1.MinY, r2.MinX - r1.MinX, r1.Depth);
            }
            else if (r2.MinX <= r1.MinX && r2.MaxX > r1.MinX && r2.MinY <= r1.MinY && r2.MaxY > r1.MinY)
            {
                    // r2 covers r1's min-X/min-Y corner: one strip right of r2 down to r2's max Y,
                    // and one full-width strip below r2.
                    int right = r2.MinX + r2.Width;
                    int down = r2.MinY + r2.Depth;
                return Union(new List<Rectangle<T, THIS>>() { 
                    new Rectangle<T, THIS>(right, r1.MinY, (r1.MinX + r1.Width) - right, down - r1.MinY),
                    new Rectangle<T, THIS>(r1.MinX, down , r1.Width, (r1.MinY + r1.Depth) - down )
                });
            }
            else if (r2.MinX <= r1.MinX && r2.MaxX > r1.MinX && r2.MaxY >= r1.MinY + r1.Depth && r2.MinY < r1.MinY + r1.Depth)
            {
                // r2 covers the min-X/max-Y corner: a full-width strip above r2 plus the part
                // right of r2 from r2.MinY to r1's max Y.
                List<Rectangle<T, THIS>> list = new List<Rectangle<T, THIS>>();
                list.Add(new Rectangle<T, THIS>(r1.MinX, r1.MinY, r1.Width, r2.MinY - r1.MinY));

                int right = r2.MinX + r2.Width;
                list.Add(new Rectangle<T, THIS>(right, r2.MinY, (r1.MinX + r1.Width) - right, (r1.MinY + r1.Depth) - r2.MinY));
                return Union(list);
            }
            else if ((r2.MinX < (r1.MinX + r1.Width) && (r2.MinX + r2.Width) >= (r1.MinX + r1.Width)) && (r2.MinY <= r1.MinY && (r2.MinY + r2.Depth) > r1.MinY))
            {
                // r2 covers the max-X/min-Y corner: the part left of r2 down to r2's max Y, plus a
                // full-width strip below r2.
                List<Rectangle<T, THIS>> list = new List<Rectangle<T, THIS>>();
                int i = r2.MinY + r2.Depth;
                list.Add(new Rectangle<T, THIS>(r1.MinX, r1.MinY, r2.MinX - r1.MinX, i - r1.MinY));
                list.Add(new Rectangle<T, THIS>(r1.MinX, i, r1.Width, r1.MinY + r1.Depth - i));
                return Union(list);
            }
            else if ((r2.MinX < (r1.MinX + r1.Width) && (r2.MinX + r2.Width) >= (r1.MinX + r1.Width)) && (r2.MinY < (r1.MinY + r1.Depth) && (r2.MinY + r2.Depth) >= (r1.MinY + r1.Depth)))
            {
                // r2 covers the max-X/max-Y corner: a full-width strip above r2 plus the part left
                // of r2 from r2.MinY on.
                return Union(new List<Rectangle<T, THIS>>() { 
                    new Rectangle<T, THIS>(r1.MinX, r1.MinY, r1.Width, r2.MinY - r1.MinY),
                    new Rectangle<T, THIS>(r1.MinX, r2.MinY, r2.MinX - r1.MinX, r1.MinY + r1.Depth - r2.MinY)
                });
            }
            else if ((r2.MinX <= r1.MinX && (r2.MinX + r2.Width) > r1.MinX) && (r2.MinX < (r1.MinX + r1.Width) && (r2.MinX + r2.Width) >= (r1.MinX + r1.Width)))
            {
                // r2 spans r1's full width but lies inside it in Y: full-width strips above and
                // below r2.
                List<Rectangle<T, THIS>> list = new List<Rectangle<T, THIS>>() { 
                    new Rectangle<T, THIS>(r1.MinX, r1.MinY, r1.Width, r2.MinY - r1.MinY)
                };
                int i = r2.MinY + r2.Depth;
                list.Add(new Rectangle<T, THIS>(r1.MinX, i, r1.Width, r1.MinY + r1.Depth - i));
                return Union(list);
            }
            else if ((r2.MinY <= r1.MinY && r2.MinY + r2.Depth > r1.MinY) && (r2.MinY < (r1.MinY + r1.Depth) && r2.MinY + r2.Depth >= r1.MinY + r1.Depth))
            {
                // r2 spans r1's full depth but lies inside it in X: full-depth pieces left and
                // right of r2.
                List<Rectangle<T, THIS>> list = new List<Rectangle<T, THIS>>() { 
                    new Rectangle<T, THIS>(r1.MinX, r1.MinY, r2.MinX - r1.MinX, r1.Depth)
                };
                int j = r2.MinX + r2.Width;
                list.Add(new Rectangle<T, THIS>(j, r1.MinY, r1.MinX + r1.Width - j, r1.Depth));
                return Union(list);
            }
            else if (r2.MinX <= r1.MinX && (r2.MinX + r2.Width) > r1.MinX)
            {
                // r2 crosses only r1's min-X edge: strips above and below r2 plus the piece right
                // of r2 at r2's depth.
                List<Rectangle<T, THIS>> list = new List<Rectangle<T, THIS>>() { 
                    new Rectangle<T, THIS>(r1.MinX, r1.MinY, r1.Width, r2.MinY - r1.MinY) };

                int i = r2.MinY + r2.Depth;
                list.Add(new Rectangle<T, THIS>(r1.MinX, i, r1.Width, r1.MinY + r1.Depth - i));

                int j = r2.MinX + r2.Width;
                list.Add(new Rectangle<T, THIS>(j, r2.MinY, r1.MinX + r1.Width - j, r2.Depth));

                return Union(list);
            }
            else if (r2.MinX < (r1.MinX + r1.Width) && (r2.MinX + r2.Width) >= (r1.MinX + r1.Width))
            {
                // r2 crosses only the max-X edge: strips above and below r2 plus the piece left of
                // it.
                List<Rectangle<T, THIS>> list = new List<Rectangle<T, THIS>>() { 
                    new Rectangle<T, THIS>(r1.MinX, r1.MinY, r1.Width, r2.MinY - r1.MinY)
                };

                int i = r2.MinY + r2.Depth;
                list.Add(new Rectangle<T, THIS>(r1.MinX, i, r1.Width, (r1.MinY + r1.Depth) - i));
                list.Add(new Rectangle<T, THIS>(r1.MinX, r2.MinY, r2.MinX - r1.MinX, r2.Depth));

                return Union(list);
            }
            else if (r2.MinY <= r1.MinY && (r2.MinY + r2.Depth) > r1.MinY)
            {
                // r2 crosses only the min-Y edge: full-depth pieces left and right of r2 plus the
                // piece below r2 at r2's width.
                List<Rectangle<T, THIS>> list = new List<Rectangle<T, THIS>>() { 
                    new Rectangle<T, THIS>(r1.MinX, r1.MinY, r2.MinX - r1.MinX, r1.Depth)
                };

                int j = r2.MinX + r2.Width;
                list.Add(new Rectangle<T, THIS>(j, r1.MinY, r1.MinX + r1.Width - j, r1.Depth));
                int i = r2.MinY + r2.Depth;
                list.Add(new Rectangle<T, THIS>(r2.MinX, i, r2.Width, r1.MinY + r1.Depth - i));

                return Union(list);
            }
            else if (r2.MinY < (r1.MinY + r1.Depth) && (r2.MinY + r2.Depth) >= r1.MinY + r1.Depth)
            {
                // r2 crosses only the max-Y edge: a full-width strip above r2, then the pieces
                // left and right of r2 from r2.MinY to r1's max Y.
                List<Rectangle<T, THIS>> list = new List<Rectangle<T, THIS>>() { 
                    new Rectangle<T, THIS>(r1.MinX, r1.MinY, r1.Width, r2.MinY - r1.MinY),
                    new Rectangle<T, THIS>(r1.MinX, r2.MinY, r2.MinX - r1.MinX, r1.MinY + r1.Depth - r2.MinY)
                };

                int i = r2.MinX + r2.Width;
                list.Add(new Rectangle<T, THIS>(i, r2.MinY, r1.MinX + r1.Width - i, r1.MinY + r1.Depth - r2.MinY));
                return Union(list);
            }
            else if ((r2.MinX == 0 && r2.MaxX == 0) || (r2.MinY == 0 && r2.MaxY == 0))
            {
                // 2D ausserhalb nichts passieren...
                return r1;
            }
            else
            {
                // When r2 lies inside r1 on both axes, the four pieces are: above, below, left and
                // right of r2. Example: r1 = (0,0,10,10) and r2 = (3,3,2,2) give (0,0,10,3),
                // (0,5,10,5), (0,3,3,2) and (5,3,5,2).
                List<Rectangle<T, THIS>> list = new List<Rectangle<T, THIS>>(){
                        new Rectangle<T, THIS>(r1.MinX, r1.MinY, r1.Width, r2.MinY - r1.MinY),
                    };
                int i = r2.MinY + r2.Depth;
                list.Add(new Rectangle<T, THIS>(r1.MinX, i, r1.Width, r1.MinY + r1.Depth - i));
                list.Add(new Rectangle<T, THIS>(r1.MinX, r2.MinY, r2.MinX - r1.MinX, r2.Depth));
                int j = r2.MinX + r2.Width;
                list.Add(new Rectangle<T, THIS>(j, r2.MinY, r1.MinX + r1.Width - j, r2.Depth));
                return Union(list);
            }
        }

        /// <summary>
        /// Returns the bounding box of all pieces, not their exact union. Example: (0,0,4,2) and
        /// (0,5,4,3) give (0,0,4,8), which also covers rows 2 to 5 between them.
        /// </summary>
        internal static Rectangle<T, THIS> Union(List<Rectangle<T, THIS>> listRects)
        {
            // The first piece replaces these start values; every call from Subtract passes two to
            // four pieces, so none of them survives.
            int minX = int.MaxValue, maxX = int.MinValue, minY = int.MaxValue, maxY = int.MinValue;
            foreach (Rectangle<T, THIS> r in listRects)
            {
                minX = Math.Min(minX, r.MinX);
                minY = Math.Min(minY, r.MinY);
                maxX = Math.Max(maxX, r.MaxX);
                maxY = Math.Max(maxY, r.MaxY);
            }

            return new Rectangle<T, THIS>(minX, minY, maxX - minX, maxY - minY);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Width and Depth are computed from the stored bounds on each read; in the sentinel state
        /// they come out as -65535.
        /// </summary>
        public int Width
        {
            get { return MaxX - MinX; }
        }

        public int Depth
        {
            get { return MaxY - MinY; }
        }

        public int MinX { get; internal set; }
        public int MinY { get; internal set; }
        public int MaxX { get; internal set; }
        public int MaxY { get; internal set; }
        #endregion
        /// <summary>
        /// Checks each bound on its own against the constructor sentinels, so a set rectangle whose
        /// MinX is exactly 32767 also reads as invalid.
        /// </summary>
        public bool IsValid{ get { return ( MinX != short.MaxValue && MinY != short.MaxValue && MaxX != short.MinValue && MaxY != short.MinValue  ); }}


        #region CTOR
        /// <summary>
        /// Inverted sentinels, with the min values at the largest short and the max values at the
        /// smallest, keep IsValid false until bounds are set.
        /// </summary>
        protected Rectangle()
        {
            MinX = short.MaxValue;
            MinY = short.MaxValue;
            MaxX = short.MinValue;
            MaxY = short.MinValue;
        }

        protected Rectangle(Rectangle<T, THIS> rect)
        {
            MinX = rect.MinX;
            MaxX = rect.MaxX;
            MinY = rect.MinY;
            MaxY = rect.MaxY;
        }

        /// <summary>
        /// Max is taken directly from the second index, not as min plus a size.
        /// </summary>
        protected Rectangle(IdxBase<T, THIS> min, IdxBase<T, THIS> max)
        {
            MinX = Convert.ToInt32(min.X);
            MinY = Convert.ToInt32(min.Y);
            MaxX = Convert.ToInt32(max.X);
            MaxY = Convert.ToInt32(max.Y);
        }

        /// <summary>
        /// Initialisiert ein neues Rechteck im 2D Koordinatensystem
        /// </summary>
        protected Rectangle(int iMinX, int iminY, int iWidth, int iHeight)
        {
            // Max is min plus size: (2, 3, 4, 5) gives MaxX 6 and MaxY 8.
            MinX = iMinX;
            MinY = iminY;
            MaxX = iMinX + iWidth;
            MaxY = iminY + iHeight;
        }
        #endregion

        #region Methods
        public override bool Equals(object obj)
        {
            // A subclass instance with the same type arguments and the same four bounds also
            // compares equal.
            return (obj is Rectangle<T, THIS> && ((Rectangle<T, THIS>)obj).MaxX == MaxX && ((Rectangle<T, THIS>)obj).MaxY == MaxY && ((Rectangle<T, THIS>)obj).MinX == MinX && ((Rectangle<T, THIS>)obj).MinY == MinY);
        }

        public override int GetHashCode()
        {
            // Hashes the same four bounds that Equals compares, so equal rectangles hash alike.
            int hashCode = MaxX.GetHashCode();
            hashCode = 29 * hashCode + MaxY.GetHashCode();
            hashCode = 29 * hashCode + MinX.GetHashCode();
            hashCode = 29 * hashCode + MinY.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Uses the same conversion as the index constructor on an existing instance, which can
        /// turn a sentinel rectangle valid.
        /// </summary>
        internal void Set(IdxBase<T, THIS> min, IdxBase<T, THIS> max)
        {
            MinX = Convert.ToInt32(min.X);
            MinY = Convert.ToInt32(min.Y);
            MaxX = Convert.ToInt32(max.X);
            MaxY = Convert.ToInt32(max.Y);
        }

        /// <summary>
        /// Both bounds are inclusive, so with MinX 0 and Width 4 an index at X = 4 counts as
        /// contained.
        /// </summary>
        internal bool Contains(IdxBase<T, THIS> blockIdx)
        {
            if (Convert.ToInt32(blockIdx.X) < MinX)
                return false;
            if (Convert.ToInt32(blockIdx.X) > MaxX)
                return false;
            if (Convert.ToInt32(blockIdx.Y) < MinY)
                return false;
            if (Convert.ToInt32(blockIdx.Y) > MaxY)
                return false;
            return true;
        }

        public override string ToString()
        {
            return "MinX: " + MinX.ToString() + ", MinY: " + MinY.ToString() + ", MaxX: " + MaxX.ToString() + ", MaxY: " + MaxY.ToString();
        }
        #endregion
    }
}
