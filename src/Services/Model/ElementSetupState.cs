namespace Ralvitra.Services.Model
{
    public class ElementSetupState
    {
        public ElementSetupState()
        {
        }

        public int GameSetupElementId { get; set; }
        public int ElementId { get; set; }

        /// <summary>
        /// Element initial properties. Format: json dict of key-value pairs
        /// </summary>
        public string Properties { get; set; }
    }
}
