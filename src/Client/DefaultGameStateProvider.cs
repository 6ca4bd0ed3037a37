/*
 * Game state provider that has no saved state, so GetState returns null.
 */
namespace Ralvitra.Client
{
    public class DefaultGameStateProvider : GameStateProvider
    {
        public override LocalSaveState GetState()
        {
            return null;
        }

        public override void Dispose()
        {
        }
    }
}
