/*
 * Game piece element that adds nothing to the inherited behaviour.
 */
namespace Ralvitra.Client
{
    public class GamePiece : Element
    {
        public GamePiece()
            : base()
        {
        }
    }
}
