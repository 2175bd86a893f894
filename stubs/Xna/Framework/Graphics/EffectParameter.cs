// Stand-in for XNA Framework 3.1's EffectParameter: keeps the value last set (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class EffectParameter
    {
        private object _value;

        internal EffectParameter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        internal object Value => _value;

        public void SetValue(bool value) { _value = value; }
        public void SetValue(int value) { _value = value; }
        public void SetValue(float value) { _value = value; }
        public void SetValue(float[] value) { _value = value; }
        public void SetValue(Vector2 value) { _value = value; }
        public void SetValue(Vector3 value) { _value = value; }
        public void SetValue(Vector4 value) { _value = value; }
        public void SetValue(Vector3[] value) { _value = value; }
        public void SetValue(Vector4[] value) { _value = value; }
        public void SetValue(Matrix value) { _value = value; }
        public void SetValue(Matrix[] value) { _value = value; }
        public void SetValue(Texture value) { _value = value; }
        public void SetValue(string value) { _value = value; }

        /// <summary>
        /// A parameter last set to another type gives Vector2.Zero here; XNA throws
        /// InvalidCastException for a parameter that is not a Vector2.
        /// </summary>
        public Vector2 GetValueVector2() => _value is Vector2 v ? v : Vector2.Zero;
    }
}
