/*
 * Plain data for an element: its id, type, nested state and an optional LockedBy id. The state has
 * its own id, position, bottom face and optional owner id.
 */
using System;
using Ralvitra.Services.Model.GameElements;

namespace Ralvitra.Services.Model
{
    public class PilotElement
    {
        public int Id { get; set; }
        public GameElementType Type { get; set; }
        public PilotElementState State { get; set; }
        public int? LockedBy {get; set;}
    }

    public class PilotElementState
    {
        public int Id { get; set; }
        public Vector3 Position { get; set; }
        public int BottomFace { get; set; }
        public int? OwnerId {get; set;}
    }
}
