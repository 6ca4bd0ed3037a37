using Ralvitra.Services.Model.GameElements;

namespace Ralvitra.Services.Model
{
    /// <summary>
    /// Identifies a group of interchangeable elements of one type, from which a random element can
    /// be picked.
    /// </summary>
    public class RandomElementInfo
    {
        /// <summary>
        /// Defines the type of grouped elements (ex. tokens)
        /// </summary>
        public GameElementType ElementsType { get; set; }

        /// <summary>
        /// Defines the ids of the exact elements (ex. heart, diamond, etc)
        /// </summary>
        public int[] ElementIds { get; set; }

        /// <summary>
        /// The group id
        /// </summary>
        public int GroupId { get; set; }

        /// <summary>
        /// The group name
        /// </summary>
        public string GroupName { get; set; }
    }

    public class GamePieceElementInfo
    {
        public GamePieceElementInfo()
        {
            // New pieces start with the Default flip rotation.
            FlipRotation = FlipRotationType.Default;
        }

        public FlipRotationType FlipRotation { get; set; }
    }
}
