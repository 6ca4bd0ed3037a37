/*
 * Holds a room's identifier, name, description and status; only code in this assembly can set
 * them.
 */
namespace Ralvitra.Client
{
    public class RoomInfo
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public RoomStatus Status { get; internal set; }
    }
}
