namespace Quaretix.InShop.Utils.JSON
{
    /// <summary>
    /// Options for JSON output serialization.
    /// </summary>
    public class JSONOptions
    {
        /// <summary>
        /// Specifies whether or not the output is practically minified.
        /// If yes, the output only has basic control characters and no extra made for human readability.
        /// </summary>
        public bool OneLineString = false;
    }
}
