/*
 * Data record pairing an element Id with a LockedBy id.
 */
namespace Ralvitra.Services.Model
{
    public class LockInfo
    {
        public int Id { get; set; }
        public int LockedBy { get; set; }
    }
}
