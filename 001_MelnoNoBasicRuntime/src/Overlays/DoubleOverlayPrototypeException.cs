/*
 * Exception that carries only a message, which it passes unchanged to the base System.Exception
 * constructor.
 */
namespace MelnoNo.BasicRuntime.Overlays
{
    public class DoubleOverlayPrototypeException : System.Exception
    {
        public DoubleOverlayPrototypeException(string message)
            : base(message)
        {
        }
    }
}
