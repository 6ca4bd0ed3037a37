namespace Ralvitra.Services.Model
{
    public class PictureCounterInfo
    {
        /// <summary>
        /// Slides information (Requirements: size must be greater than 0)
        /// </summary>
        public SlideInfo[] Slides { get; set; }
    }
}
