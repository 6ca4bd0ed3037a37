namespace Ralvitra.Services.Model.GameElements
{
    public enum GameElementForm
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Hexagonal Cell Model is Selected
        /// </summary>
        Hexagonal = 1,

        /// <summary>
        /// Meeple Model is Selected
        /// </summary>
        Meeple = 2
    }
}
