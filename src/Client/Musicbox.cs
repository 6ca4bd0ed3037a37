/*
 * Musicbox element whose constructor only calls the base constructor.
 */
namespace Ralvitra.Client
{
    public class Musicbox : Element
    {
        public Musicbox()
            : base()
        {
        }
    }
}
