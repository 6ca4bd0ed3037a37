/*
 * Static helpers: a non-negative millisecond tick, and a conversion of a manifest's front magnetic
 * map into one array of MagneticPoint shapes.
 */
using System;
using System.Linq;
using Ralvitra.Services.Model;

namespace Ralvitra.Client
{
    internal class Utils
    {
        public static int CurrentMilliseconds()
        {
            // Masking with Int32.MaxValue clears the sign bit, so the result stays non-negative
            // after Environment.TickCount wraps. For example, a TickCount of -1 becomes
            // 2147483647.
            return Environment.TickCount & Int32.MaxValue;
        }

        public static MagneticPoint[] GetMagneticPoints(ManifestInfo manifest)
        {
            // A null manifest or map gives null. A map with no circles or rectangles gives an
            // empty array.
            if (manifest == null || manifest.FrontMagneticMap == null) return null;

            var magneticPoints = new System.Collections.Generic.List<MagneticPoint>();

            var magneticMap = manifest.FrontMagneticMap;

            if (magneticMap.Circles != null && magneticMap.Circles.Length > 0)
            {
                // Circles are added first and rectangles after, as polygons built from their
                // corners, so the array holds all circles followed by all rectangles.
                var circles = magneticMap.Circles.Select(x => (MagneticPoint)new MagneticCircle(x.Center, x.MagneticPoint, x.Radius, x.Angle, x.BottomFace));
                magneticPoints.AddRange(circles);
            }

            if (magneticMap.Rectangles != null && magneticMap.Rectangles.Length > 0)
            {
                var polygons = magneticMap.Rectangles.Select(x => (MagneticPoint)new MagneticPolygon(x.Center, x.MagneticPoint, x.Corners, x.Angle, x.BottomFace));
                magneticPoints.AddRange(polygons);
            }

            return magneticPoints.ToArray();
        }
    }
}
