namespace Shared.CCF3
{
    /// <summary>
    /// A further header (model_N.ccm) of a model and the MD5 hash its file must have.
    /// </summary>
    public interface ICCMHash
    {
        string CCM { get; }
        string Hash { get; }
        ModelUrl ModelUrl { get; }
    }
}
