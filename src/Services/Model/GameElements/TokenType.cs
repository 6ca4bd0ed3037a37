namespace Ralvitra.Services.Model.GameElements
{
    public enum TokenType
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Token hat just one secure zone on top
        /// </summary>
        Horizontal = 1,

        /// <summary>
        /// standee-like token
        /// Token hat just one secure zone of 1/2 height on top
        /// </summary>
        Standee = 2,

        /// <summary>
        /// Token that has two zones on the top and on the bottom
        /// </summary>
        Vertical = 3
    }
}
