namespace CityViewer.XML.Types
{
    /// <summary>
    /// How the camera moves and projects. The runtime's camera moves in the Exploration_* modes and
    /// Topological; the viewers' names for the same modes stand as aliases of them.
    /// </summary>
    public enum CameraMode
    {
        Perspective = 0,
        Free,
        FREEFLY = Free,
        Fly,
        Helicopter,
        Exploration_Walk,
        Pedestrian = Exploration_Walk,
        Walk = Exploration_Walk,
        Exploration_Orbit,
        Plane = Exploration_Orbit_Model,
        Orbital = Exploration_Orbit,
        Exploration_Orbit_Model,
        Straddle,
        ROUTE_NAV,
        Custom,
        Topological,
        Ortho = Topological,
        Orthogonal = Topological,
        Orthographic = Topological,
        TOPVIEW = Topological,
        Isometric,
        FournPi,
        Screenshot,
        Background,
        RestrictCameraToModelTop,
        Street,
        Stereo,
        Stereo3D,
        Flight,
        Earth,
        CAMERA_MODE_PEDESTRIAN = Pedestrian,
        CAMERA_MODE_FREELOOK = Free,
    }
}
