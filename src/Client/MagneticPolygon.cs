using System;
using System.Linq;
using Ralvitra.Services.Model;

namespace Ralvitra.Client
{
    /// <summary>
    /// Represents magnetic point, where the shape is a polygon.
    /// </summary>
    public class MagneticPolygon : MagneticPoint
    {
        /// <summary>
        /// The points of the polygon.
        /// </summary>
        public Vector2[] Points { get; protected set; }

        /// <summary>
        /// Gets the type of the shape.
        /// </summary>
        /// <value>
        /// Type of the shape.
        /// </value>
        public override ShapeType Shape
        {
            get { return ShapeType.Polygon; }
        }

        public MagneticPolygon(Vector2 center, Vector2 magnetPoint, Vector2[] points, float? angle = null, byte? face = null) : base(center, magnetPoint, angle, face)
        {
            Points = points;
            // Points must be set before this, since the radius is measured from them.
            Radius = GetOuterRadius();
        }

        public override bool Contains(Vector2 point)
        {
            // The radius test is a cheap bounding check run before the angle sum.
            return DistanceTo(point) <= Radius && PointInPolygon(point.X, point.Y);
        }

        /// <summary>
        /// Gets the outer radius of this polygon.
        /// </summary>
        /// <returns>Outer radius.</returns>
        protected float GetOuterRadius()
        {
            var result = 0f;
            // For an empty Points array the radius stays 0.
            foreach (var distance in Points.Select(p => Vector2.Distance(p, Center)))
                result = Math.Max(result, distance);
            return result;
        }

        /// <summary>
        /// Determines whether a point is inside a polygon.
        /// </summary>
        /// <param name="x">The X-coordinate of point to test.</param>
        /// <param name="y">The Y-coordinate of point to test.</param>
        /// <returns>True, if the specified point exists inside the polygon, otherwise - false.</returns>
        protected bool PointInPolygon(float x, float y)
        {
            var angle = 0f;
            var n = Points.Length - 1;
            // This closes the polygon by joining the last vertex back to the first. It needs at
            // least one point and throws on an empty array.
            angle += GetAngle(Points[n].X, Points[n].Y, x, y, Points[0].X, Points[0].Y);

            for (var i = 0; i < n; i++)
            {
                angle += GetAngle(Points[i].X, Points[i].Y, x, y, Points[i + 1].X, Points[i + 1].Y);
            }

            // Winding-angle test: the signed angles sum to about 2π when the point is inside and
            // to about 0 when it is outside.
            return Math.Abs(angle) > Math.PI;
        }

        /// <summary>
        /// Determines the angle of points A and C relatively point B. 
        /// </summary>
        /// <param name="Ax">X-coordinate of point A.</param>
        /// <param name="Ay">Y-coordinate of point A.</param>
        /// <param name="Bx">X-coordinate of point B.</param>
        /// <param name="By">Y-coordinate of point B.</param>
        /// <param name="Cx">X-coordinate of point C.</param>
        /// <param name="Cy">Y-coordinate of point C.</param>
        /// <returns>Angle in radians.</returns>
        protected static float GetAngle(float Ax, float Ay, float Bx, float By, float Cx, float Cy)
        {
            var dotProduct = DotProduct(Ax, Ay, Bx, By, Cx, Cy);
            var crossProduct = CrossProductLength(Ax, Ay, Bx, By, Cx, Cy);
            // Atan2 of the cross and dot products gives the signed angle in the range -π to π.
            return (float)Math.Atan2(crossProduct, dotProduct);
        }


        /// <summary>
        /// Determines the length of the cross product.
        /// </summary>
        /// <param name="Ax">X-coordinate of point A.</param>
        /// <param name="Ay">Y-coordinate of point A.</param>
        /// <param name="Bx">X-coordinate of point B.</param>
        /// <param name="By">Y-coordinate of point B.</param>
        /// <param name="Cx">X-coordinate of point C.</param>
        /// <param name="Cy">Y-coordinate of point C.</param>
        /// <returns>The length of the cross product.</returns>
        protected static float CrossProductLength(float Ax, float Ay, float Bx, float By, float Cx, float Cy)
        {
            float BAx = Ax - Bx;
            float BAy = Ay - By;
            float BCx = Cx - Bx;
            float BCy = Cy - By;
            return BAx * BCy - BAy * BCx;
        }

        /// <summary>
        /// Calculates a dot product.
        /// </summary>
        /// <param name="Ax">X-coordinate of point A.</param>
        /// <param name="Ay">Y-coordinate of point A.</param>
        /// <param name="Bx">X-coordinate of point B.</param>
        /// <param name="By">Y-coordinate of point B.</param>
        /// <param name="Cx">X-coordinate of point C.</param>
        /// <param name="Cy">Y-coordinate of point C.</param>
        /// <returns>Dot product.</returns>
        protected static float DotProduct(float Ax, float Ay, float Bx, float By, float Cx, float Cy)
        {
            float BAx = Ax - Bx;
            float BAy = Ay - By;
            float BCx = Cx - Bx;
            float BCy = Cy - By;

            return BAx * BCx + BAy * BCy;
        }
    }
}
