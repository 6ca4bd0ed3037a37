/*
 * Factory whose Create builds a SingleConnection for the model; subclasses may override it.
 */
using Ralvitra.Client.Photon;

namespace Ralvitra.Client
{
    public class GameConnectionFactory
    {
        public virtual GameConnection Create(Model model)
        {
            return new SingleConnection(model);
        }
    }
}
