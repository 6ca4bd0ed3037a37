namespace Ralvitra.Services.Model
{
    /// <summary>
    /// Behaviour information for game table element
    /// </summary>
    public class ElementBehaviourInfo
    {
        public ElementBehaviourInfo()
        {
            // Starts with a fully default behaviour. Unlike the nested behaviours, this property
            // can later be set to null.
            Behaviour = new BehaviourInfo();
        }

        /// <summary>
        /// Public element id
        /// </summary>
        public long PublicElementId { get; set; }
 
        /// <summary>
        /// Allows for action on element
        /// </summary>
        public BehaviourInfo Behaviour { get; set; }
    }
}
