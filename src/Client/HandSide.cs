namespace Ralvitra.Client
{
    /// <summary>
    /// The side of a container that elements are pushed to: Back appends, Front inserts first.
    /// </summary>
    public enum HandSide : byte
    {
        Back = 0,
        Front = 1
    }
}
