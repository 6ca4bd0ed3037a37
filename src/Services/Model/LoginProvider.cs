/*
 * Login providers; Ralvitra is 0, so it is the default.
 */
namespace Ralvitra.Services.Model
{
    public enum LoginProvider : int
    {
        Ralvitra = 0,
        Facebook = 1,
        Twitter = 2,
        Google = 3,
        Steam = 4
    }
}
