namespace MelnoNo.BasicRuntime.Domain
{
    using Shared.CCF3;
    using Shared.Classes;

    /// <summary>
    /// Identifies a hit object together with its kind, location and the model URL it belongs to.
    /// </summary>
    public interface IObjectId
    {
        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        ObjectIdType Type { get; }

        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <value>The position.</value>
        Location Position { get; }

        ModelUrl Url { get; }

        /// <summary>
        /// Determines whether [is equal to] [the specified other].
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns><c>true</c> if [is equal to] [the specified other]; otherwise, <c>false</c>.</returns>
        bool Equals(IObjectId other);
    }
}
