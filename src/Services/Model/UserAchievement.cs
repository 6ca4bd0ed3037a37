/*
 * Achievements a user can hold, with None as the zero default.
 */
namespace Ralvitra.Services.Model
{
    public enum UserAchievement
    {
        None = 0,
        KsHero = 1,
        EaHero = 2,
    }
}
