namespace Ralvitra.Services.Model
{
    /// <summary>
    /// Base information about slides
    /// </summary>
    public class SlideInfo
    {
        /// <summary>
        /// Slide name (Requirements: required value; unique)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Slide value (Requirements: required value; unique; greater than or equals to 0)
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// Position of slide in list (Requirements: unique, greater than or equals to 0)
        /// </summary>
        public int Order { get; set; }
    }
}
