/*
 * Surface element settings; the fog color is "#000000" until it is set.
 */
namespace Ralvitra.Services.Model
{
    public class SurfaceElementInfo
    {
        public SurfaceElementInfo()
        {
            FogColor = "#000000";
        }

        public string FogColor { get; set; }
    }
}
