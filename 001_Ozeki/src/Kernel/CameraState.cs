namespace Ozeki.Camera
{
    /// <summary>
    /// The state of a camera: being set up, streaming, stopped, failed, or not known (an open that
    /// came to nothing).
    /// </summary>
    public enum CameraState
    {
        Unknown,
        Initialize,
        Connected,
        Disconnected,
        Error
    }
}
