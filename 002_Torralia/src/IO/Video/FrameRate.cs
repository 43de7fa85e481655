namespace Torralia.IO.Video
{
    /// <summary>
    /// Defines common frame rates using conventional values.
    /// </summary>
    public static class FrameRate
    {
        /// <summary>
        /// 15/1.001 fps.
        /// </summary>
        public const double FPS_15 = 14.985;

        /// <summary>
        /// 24/1.001 fps.
        /// </summary>
        public const double FPS_24 = 23.976;

        /// <summary>
        /// 30/1.001 fps.
        /// </summary>
        public const double FPS_30 = 29.97;

        /// <summary>
        /// 60/1.001 fps.
        /// </summary>
        public const double FPS_60 = 59.94;

        /// <summary>
        /// 120/1.001 fps.
        /// </summary>
        public const double FPS_120 = 119.88;

        /// <summary>
        /// 240/1.001 fps.
        /// </summary>
        public const double FPS_240 = 239.76;
    }
}
