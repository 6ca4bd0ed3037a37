using Ralvitra.Services.Model;

namespace Ralvitra.Client
{
    /// <summary>
    /// Represents magnetic point, where the shape is a circle.
    /// </summary>
    public class MagneticCircle : MagneticPoint
    {
        /// <summary>
        /// Widens the circle by 10 percent. For example, a radius of 2 tests against 2.2.
        /// </summary>
        private static readonly float Offset = 1.1f;


        /// <summary>
        /// Gets the type of the shape.
        /// </summary>
        /// <value>
        /// Type of the shape.
        /// </value>
        public override ShapeType Shape
        {
            get { return ShapeType.Circle; }
        }

        public MagneticCircle(Vector2 center, Vector2 magnetPoint, float radius, float? angle = null, byte? face = null) : base(center, magnetPoint, angle, face)
        {
            Radius = radius * Offset;
        }

        public override bool Contains(Vector2 point)
        {
            return DistanceTo(point) <= Radius;
        }
    }
}
