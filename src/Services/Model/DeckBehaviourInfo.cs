namespace Ralvitra.Services.Model
{
    /// <summary>
    /// Behaviour of deck elements
    /// </summary>
    public class DeckBehaviourInfo : ContainerBehaviourInfo
    {
        public DeckBehaviourInfo()
        {
            // Deck settings: deal, draw and take come from the container defaults, and shuffling
            // is allowed.
            AllowShuffle = true;
        }

        /// <summary>
        /// Is shuffle action allowed
        /// </summary>
        public bool AllowShuffle { get; set; }
    }
}
