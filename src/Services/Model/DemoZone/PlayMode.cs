/*
 * Ways to play: Online at zero as the default, then HotSeat and Solo in steps of ten.
 */
namespace Ralvitra.Services.Model.DemoZone
{
    public enum PlayMode
    {
        Online = 0,

        HotSeat = 10,

        Solo = 20
    }
}
