/*
 * Bag behaviour keeps the container permissions from the base class and adds
 * VisibleToOthersOnTake, which starts true.
 */
namespace Ralvitra.Services.Model
{
    public class BagBehaviourInfo : ContainerBehaviourInfo
    {
        public BagBehaviourInfo()
        {
            VisibleToOthersOnTake = true;
        }

        public bool VisibleToOthersOnTake { get; set; }
    }
}
