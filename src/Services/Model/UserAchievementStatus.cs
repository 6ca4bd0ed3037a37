namespace Ralvitra.Services.Model
{
    public enum UserAchievementStatus
    {
        None = 0,

        Panding = 1, // on review
        Active = 2 // became active (reviewed)
    }
}
