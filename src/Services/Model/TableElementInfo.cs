/*
 * Table element settings; the tablecloth scale mode starts as ScaleMode.Fill.
 */
namespace Ralvitra.Services.Model
{
    public class TableElementInfo
    {
        public TableElementInfo()
        {
            TableclothScaleMode = ScaleMode.Fill;
        }

        public ScaleMode TableclothScaleMode { get; set; }
    }
}
