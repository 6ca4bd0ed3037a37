/*
 * Holds table permissions and preferences; a new instance denies inviting and managing players,
 * party and turn-based play, accepts any skill type, leaves voice chat null and has an empty
 * language list.
 */
namespace Ralvitra.Services.Model
{
    public sealed class GameTableSettings
    {
        public GameTableSettings()
        {
            AllowManageTurnbased = false;
            AllowManageParty = false;
            AllowManagePlayers = false;
            AllowInvitePlayers = false;
            UserSkillType = UserSkillType.Any;
            UseVoiceChat = null;
            LanguageIds = new int[0];
        }

        public bool AllowInvitePlayers { get; set; }

        public bool AllowManagePlayers { get; set; }

        public bool AllowManageParty { get; set; }

        public bool AllowManageTurnbased { get; set; }

        public UserSkillType UserSkillType { get; set; }

        public bool? UseVoiceChat { get; set; }

        public int[] LanguageIds { get; set; }

        /// <summary>
        /// One shared instance that allows all four management actions. readonly fixes only the
        /// reference; its properties stay settable, so a change made through it reaches every
        /// reader.
        /// </summary>
        public static readonly GameTableSettings DemoSettings = new GameTableSettings
        {
            AllowManagePlayers = true,
            AllowManageParty = true,
            AllowInvitePlayers = true,
            AllowManageTurnbased = true,
            UserSkillType = UserSkillType.Any,
            UseVoiceChat = null,
            LanguageIds = new int[0]
        };
    }
}
