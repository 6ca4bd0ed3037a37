/*
 * Describes one turn-based step by name, description and control type; TurnByTurnControlInfo holds
 * the turn direction, whether turn time is shown, strictness and the first player.
 */
namespace Ralvitra.Services.Model
{
    public class TurnbasedStepInfo
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public TurnControlType TurnControlType { get; set; }

        public TurnByTurnControlInfo TurnByTurnControl { get; set; }
    }

    public class TurnByTurnControlInfo
    {
        public TurnDirection TurnsDirection { get; set; }
        
        public bool ShowTurnTime { get; set; }

        public bool Strict { get; set; }

        public TurnbasedFirstPlayer FirstPlayer { get; set; }
    }
}
