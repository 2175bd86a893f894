namespace Shared.Classes
{
    /// <summary>
    /// A coordinate axis; used for the model's up axis (<see cref="Location.UpAxis"/>). The
    /// other names are aliases: the Y-up names all stand for Y, the Z-up names for Z.
    /// </summary>
    public enum CoordinateSystemAxis
    {
        X = 0,
        Y = 1,
        Z = 2,

        PositiveY = Y,
        YAxis = Y,
        YAxisUp = Y,
        YUp_RightHanded = Y,
        /// <summary>Model X is the negated geo X, model Y the geo height and model Z the geo Y.</summary>
        XfromYZ = Y,
        Up = Y,

        PositiveZ = Z,
        Z_Up = Z,
    }
}
