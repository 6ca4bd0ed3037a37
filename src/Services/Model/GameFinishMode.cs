/*
 * How a game ends; None is the zero default.
 */
namespace Ralvitra.Services.Model
{
    public enum GameFinishMode : int
    {
        None = 0,
        VictoryPoints = 10,
        VictoryAndDefeat = 20,
        Cooperative = 30
    }
}
