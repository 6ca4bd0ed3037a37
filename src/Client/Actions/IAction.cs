/*
 * Command contract: Type says which ActionType the command is, and Execute performs it.
 */
namespace Ralvitra.Client.Actions
{
    public interface IAction
    {
        ActionType Type { get; }

        void Execute();
    }
}
