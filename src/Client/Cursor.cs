/*
 * Limits how often one player's cursor moves are sent. Move sends a MoveCursorAction only when
 * more than 100 ms have passed since the last sent move and drops the rest, and it does not update
 * Position or Rotation.
 */
using System;
using Ralvitra.Client.Actions;
using Ralvitra.Services.Model;

namespace Ralvitra.Client
{
    public class Cursor
    {
        #region constructors

        internal Cursor(Player player)
        {
            this._player = player;
            this._lastMoveTics = 0;
            this.Position = this.Rotation = new Vector3();
        }

        #endregion

        #region attributes

        private readonly Player _player;
        /// <summary>
        /// Time of the last sent move; starting at 0 lets the first move through unless the counter
        /// reads within 100 of 0.
        /// </summary>
        private int _lastMoveTics;

        #endregion

        #region properties

        public Vector3 Position { get; internal set; }

        public Vector3 Rotation { get; internal set; }

        #endregion

        #region operations

        public void Move(Vector3 position, Vector3 rotation)
        {
            Int32 currentTics = Utils.CurrentMilliseconds();

            // Example: last send at 1000, a call at 1050 is dropped and one at 1101 is sent.
            // Math.Abs also lets a move through if the counter has gone back by more than 100.
            if (Math.Abs(currentTics - this._lastMoveTics) > 100)
            {
                MoveCursorAction action = new MoveCursorAction(this._player, position, rotation);
                action.Execute();
                this._lastMoveTics = currentTics;
            }
        }

        #endregion
    }
}
