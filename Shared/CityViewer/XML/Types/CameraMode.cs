namespace CityViewer.XML.Types
{
    /// <summary>
    /// How the camera moves and projects.
    /// </summary>
    public enum CameraMode
    {
        Perspective = 0,
        Free,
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
        Street,
        Orbital,
        Walk,
        Stereo,
        Stereo3D,
        Flight,
        Earth,
        CAMERA_MODE_PEDESTRIAN = Pedestrian,
        CAMERA_MODE_FREELOOK = Free,
    }
}
