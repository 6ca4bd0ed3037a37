using Ralvitra.Services.Model;

namespace Ralvitra.Client
{
    /// <summary>
    /// A snap zone on an element. A dragged piece whose point falls inside the zone is pulled to
    /// MagnetPoint, optionally with a forced angle and face.
    /// </summary>
    public abstract class MagneticPoint
    {
        /// <summary>
        /// Type of the shape.
        /// </summary>
        public enum ShapeType
        {
            /// <summary>
            /// Circle shape.
            /// </summary>
            Circle,
            /// <summary>
            /// Polygon shape.
            /// </summary>
            Polygon
        }

        /// <summary>
        /// Gets the type of the shape.
        /// </summary>
        /// <value>
        /// Type of the shape.
        /// </value>
        public abstract ShapeType Shape { get; }

        /// <summary>
        /// Geometric center of the shape.
        /// </summary>
        public Vector2 Center { get; protected set; }

        /// <summary>
        /// Magnetic point that is used to calculate the magnetic position.
        /// </summary>
        public Vector2 MagnetPoint { get; protected set; }

        /// <summary>
        /// Angle in which the element will be rotated on magnetic point.
        /// </summary>
        public float? Angle { get; protected set; }

        /// <summary>
        /// Type of the bottom face, that should be forced to set for the element.
        /// </summary>
        public byte? BottomFace { get; protected set; }

        /// <summary>
        /// Pieces are matched against this radius. A circle stores its radius with a margin added,
        /// while a polygon stores the distance to its farthest vertex.
        /// </summary>
        public float Radius { get; protected set; }

        protected MagneticPoint(Vector2 center, Vector2 magnetPoint, float? angle = null, byte? face = null)
        {
            // With no separate center given, the magnet point serves as the center.
            Center = center ?? magnetPoint;
            MagnetPoint = magnetPoint;
            Angle = angle;
            BottomFace = face;
        }

        /// <summary>
        /// Get distance to the center of each point, that contains in this magnetic point, from the specified point .
        /// </summary>
        /// <param name="point">The point, from which to measure the distance.</param>
        /// <returns>Distance from the specified point to the center of each point, that contains in this magnetic point.</returns>
        public virtual float DistanceTo(Vector2 point)
        {
            return Vector2.Distance(point, Center);
        }

        /// <summary>
        /// Determines whether the object is a circle.
        /// </summary>
        /// <returns></returns>
        public virtual bool IsCircle()
        {
            return Shape.Equals(ShapeType.Circle);
        }

        /// <summary>
        /// Determines whether the object is a polygon.
        /// </summary>
        /// <returns></returns>
        public virtual bool IsPolygon()
        {
            return Shape.Equals(ShapeType.Polygon);
        }

        /// <summary>
        /// Determines whether the specified point is in this magnetic point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>True, if the this point contains in this magnetic point, otherwise - false.</returns>
        public abstract bool Contains(Vector2 point);
    }
}
