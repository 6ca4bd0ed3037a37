namespace Ralvitra.Services.Model
{
    /// <summary>
    /// A sprite's area in normalized atlas coordinates, (0,0) being the left bottom corner.
    /// </summary>
    public class Rectangle
    {
        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }
    }
}
