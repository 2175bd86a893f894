namespace Shared.Semantic
{
    /// <summary>
    /// The value type of a semantic attribute.
    /// </summary>
    public enum SemanticValueType
    {
        Unknown = 0,
        Undefined,
        String,
        Text,
        Integer,
        Double,
        Boolean,
        Date,
        DateTime,
        Year,
        WebUrl,
        FileUrl,
        NamedLink,
        NamedLinkList,
        Array,
        BoundingBox,
        Rule,
    }
}
