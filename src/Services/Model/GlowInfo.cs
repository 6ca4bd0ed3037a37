namespace Ralvitra.Services.Model
{
    /// <summary>
    /// Glow settings; only the alpha part of Color takes effect.
    /// </summary>
    public class GlowInfo
    {
        /// <summary>
        /// Color of the glow in #RRGGBBAA format. Only AA component is considered.
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// Power of the glow. Values should be in the range of (0, 1].
        /// </summary>
        public float Intensity { get; set; }

        /// <summary>
        /// Pattern of the glow.
        /// </summary>
        public GlowEffect Effect { get; set; }

        /// <summary>
        /// Type of the glowing.
        /// </summary>
        public GlowType Type { get; set; }
    }
}
