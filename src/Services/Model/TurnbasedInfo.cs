/*
 * Describes turn-based play: a mode, a list of steps and an initial step number.
 */
namespace Ralvitra.Services.Model
{
    public class TurnbasedInfo
    {
        /// <summary>
        /// Reports a step count of 0 when Steps is null.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Mode: '{0}', StepsCnt: '{1}', InitialStep: '{2}'",
                Mode, Steps != null ? Steps.Length : 0, InitialStep);
        }

        public TurnbasedMode Mode { get; set; }

        public TurnbasedStepInfo[] Steps { get; set; }

        public int InitialStep { get; set; }
    }
}
