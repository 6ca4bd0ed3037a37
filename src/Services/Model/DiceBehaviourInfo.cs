/*
 * Holds dice permissions; rolling stays allowed unless AllowRoll is set false.
 */
namespace Ralvitra.Services.Model
{
    public class DiceBehaviourInfo
    {
        public DiceBehaviourInfo()
        {
            AllowRoll = true;
        }

        public bool AllowRoll { get; set; }
    }
}
