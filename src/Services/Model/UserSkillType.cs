/*
 * Skill levels spaced a hundred apart, rising from Newbie to Expert; Any is zero.
 */
namespace Ralvitra.Services.Model
{
    public enum UserSkillType
    {
        Any = 0,
        Newbie = 100,
        KnowRules = 200,
        Expert = 300
    }
}
