/*
 * Game state provider that returns no saved state and disposes nothing.
 */
namespace Ralvitra.Client
{
    public class NosaveGameStateProvider : GameStateProvider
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
