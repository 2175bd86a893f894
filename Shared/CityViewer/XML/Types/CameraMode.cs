namespace CityViewer.XML.Types
{
    /// <summary>
    /// How the camera moves and projects.
    /// </summary>
    public enum CameraMode
    {
        Free = 0,
        FREEFLY = Free,
        Fly,
        Helicopter,
        Plane,
        Pedestrian,
        Exploration_Walk,
        Exploration_Orbit,
        Exploration_Orbit_Model,
        Straddle,
        ROUTE_NAV,
        Custom,
        Ortho,
        Orthogonal = Ortho,
        Orthographic = Ortho,
        TOPVIEW,
        Topological,
        Isometric,
        FournPi,
        Screenshot,
        Background,
        RestrictCameraToModelTop,
    }
}
