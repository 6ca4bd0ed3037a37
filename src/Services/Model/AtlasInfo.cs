namespace Ralvitra.Services.Model
{
    /// <summary>
    /// Descriptor of a decoded atlas
    /// </summary>
    public class AtlasInfo
    {
        /// <summary>
        /// Height of the atlas
        /// </summary>
        public int Height { get; set; }


        /// <summary>
        /// Width of the atlas
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Compressed texture
        /// </summary>
        public ResourceInfo Resource { get; set; }

        /// <summary>
        /// Descriptors of sprites. Coordinates are given in normalized atlas coordinates, where (0,0) is the left bottom corner of the atlas.
        /// The ith element in this array corresponds to the tid sprite.
        /// </summary>
        public Rectangle[] Sprites { get; set; }
    }
}
