/*
 * Holds rule documents: each rule has a name, a language and numbered page URLs, and a short form
 * gives language, URL and order.
 */
namespace Ralvitra.Services.Model
{
    public class GameRulesInfo
    { 
        public GameRuleInfo[] Rules { get; set; }
    }

    public class GameRuleInfo
    {
        public string Name { get; set; }
        public string Language { get; set; }
        public GameRulePage[] Pages { get; set; }
    }

    public class GameRulePage
    {
        public string Url { get; set; }
        public int Number { get; set; }
    }

    public class GameRuleShort
    {
        public string Language { get; set; }
        public string Url { get; set; }
        public int Order { get; set; }
    }
}
