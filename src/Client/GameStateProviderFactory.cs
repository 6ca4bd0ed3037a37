/*
 * Factory returning a DefaultGameStateProvider and ignoring both arguments.
 */
namespace Ralvitra.Client
{
    public class GameStateProviderFactory
    {
        public virtual GameStateProvider Create(Model model, Config config)
        {
            return new DefaultGameStateProvider();
        }
    }
}
