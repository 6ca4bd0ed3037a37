/*
 * Account state: NotActivated is the zero default, then Activated and PasswordResetRequested.
 */
namespace Ralvitra.Services.Model
{
    public enum UserStatus
    {
        NotActivated = 0,

        /// <summary>
        ///   Activated user
        /// </summary>
        Activated = 1,

        PasswordResetRequested = 2
    }
}
