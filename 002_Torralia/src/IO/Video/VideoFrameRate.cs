namespace Torralia.IO.Video
{
    /// <summary>
    /// Enumerates common video frame rates.
    /// </summary>
    public enum VideoFrameRate
    {
        /// <summary>
        /// 15/1.001 fps.
        /// </summary>
        FPS_15,
        /// <summary>
        /// 24/1.001 fps.
        /// </summary>
        FPS_24,
        /// <summary>
        /// 30/1.001 fps.
        /// </summary>
        FPS_30,
        /// <summary>
        /// 60/1.001 fps.
        /// </summary>
        FPS_60,
        /// <summary>
        /// 120/1.001 fps.
        /// </summary>
        FPS_120,
        /// <summary>
        /// 240/1.001 fps.
        /// </summary>
        FPS_240,
    }
}
