/*
 * A two-point line whose end point can be moved after creation. The start and end go to the base
 * constructor as a two-element array, and End reads and writes slot 1 of that list under the
 * instance lock.
 */
using Vector3 = SlimMath.Vector3;
namespace MelnoNo.BasicRuntime.Lines
{
    /// <summary>
    /// Helper für das effiziente Rendern von vielen einfarbigen Linien.
    /// </summary>
    public class SingleLine:Line
    {
        public Vector3 Start { get; protected set; }
        
        public Vector3 End 
        { 
            get
            {
                lock (this)
                {
                    return Points[1];
                }
            }
            set
            {
                lock (this)
                {
                    // Writing into the list in place does not run the Points setter, so the
                    // triangle buffers have to be rebuilt by calling BuildLine here.
                    Points[1] = value;
                    BuildLine();
                }
            }
        }

        public SingleLine(Vector3 vecStart, Vector3 vecEnd, Microsoft.Xna.Framework.Graphics.Color color, float fThickness, Microsoft.Xna.Framework.Graphics.GraphicsDevice dxDevice, System.EventHandler evDisposed)
            : base(new Vector3[] { vecStart, vecEnd }, color, fThickness, dxDevice, evDisposed)
        {
            Start = vecStart;
            End = vecEnd;
        }

    }
}
