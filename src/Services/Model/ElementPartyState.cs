/*
 * Holds one property value of a game setup element as a string, for a party's state.
 */
namespace Ralvitra.Services.Model
{
    public class ElementPartyState
    {
        public ElementPartyState()
        {
        }

        public int GameSetupElementId { get; set; }
        public ElementProperty Property { get; set; }
        public string Value { get; set; }
    }
}
