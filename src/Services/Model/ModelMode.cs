/*
 * Client modes; GetServerUrl picks the setups route only for Setup.
 */
namespace Ralvitra.Services.Model
{
    public enum ModelMode : int
    {
        Undefined = 0,
        Preview = 1,
        Setup = 2,
        Game = 3,
        Demo = 4,
        DemoGame = 5
    }
}
