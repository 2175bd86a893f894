namespace Shared.Classes
{
    /// <summary>
    /// The kind of semantic data file that is requested for a model.
    /// </summary>
    public enum SemanticType
    {
        eDatabase = 0,
    }
}
