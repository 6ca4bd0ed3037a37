using Ralvitra.Services.Model.GameElements;

namespace Ralvitra.Services.Model
{
    /// <summary>
    /// Magnetism information. Left corners position defined in a clockwise direction
    /// </summary>
    public class MagneticMapInfo
    {
        public override string ToString()
        {
            // Null arrays are counted as zero, so ToString never throws on an empty map.
            return string.Format("'{0}' circles, '{1}' rectangles", 
                Circles != null ? Circles.Length : 0,
                Rectangles != null ? Rectangles.Length : 0);
        }

        /// <summary>
        /// Magnetic circles information
        /// </summary>
        public MagneticCircle[] Circles { get; set; }

        /// <summary>
        /// Magnetic rectangles information
        /// </summary>
        public MagneticRectangle[] Rectangles { get; set; }

        /// <summary>
        /// Element types, where magnetic area is used(array of GameElementType)
        /// </summary>
        public GameElementType[] ElementTypes { get; set; }
    }

    /// <summary>
    /// Base for magnetic areas. A null Angle or BottomFace leaves the area unrestricted by that
    /// property.
    /// </summary>
    public abstract class MagneticShape
    {

        protected MagneticShape()
        {
        }

        /// <summary>
        /// Angle in degree where elements are catched by m.area. If not set element catched by any angle
        /// </summary>
        public float? Angle { get; set; }

        /// <summary>
        /// Bottom face position of the element for this m.area, equals to ElementConfigurationManifestInfo#BottomFace
        /// </summary>
        public byte? BottomFace { get; set; }

        /// <summary>
        /// Absolute coordinates of center
        /// </summary>
        public Vector2 Center { get; set; }

        /// <summary>
        /// Absolute coordinates of magnetic point
        /// </summary>
        public Vector2 MagneticPoint { get; set; }
    }

    /// <summary>
    /// Position in cartesian coordinate system
    /// </summary>
    public class MagneticCircle : MagneticShape
    {
        public float Radius { get; set; }
    }

    public class MagneticRectangle : MagneticShape
    {
        /// <summary>
        /// Corners of the rectangle, in a clockwise direction, defined from leftmost
        /// </summary>
        public Vector2[] Corners { get; set; }
    }
}
