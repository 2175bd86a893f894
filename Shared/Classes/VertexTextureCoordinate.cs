namespace Shared.Classes
{
    /// <summary>
    /// A texture coordinate (u = t1, v = t2).
    /// </summary>
    public struct VertexTextureCoordinate
    {
        public float t1;
        public float t2;

        public VertexTextureCoordinate(float t1, float t2)
        {
            this.t1 = t1;
            this.t2 = t2;
        }
    }
}
