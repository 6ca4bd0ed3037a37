/*
 * Defines the base for a game network connection. Subclasses implement starting, stopping,
 * servicing and event sending, while the base tracks one connection state. Setting State to a new
 * value logs it and queues a GameConnectionStateChangedEvent carrying this connection. Setting the
 * same value does nothing. Disposing just calls Close.
 */
using System;
using System.Collections;
using static Ralvitra.Client.Model.Events;
using Ralvitra.Client.Photon;

namespace Ralvitra.Client
{
    public abstract class GameConnection : IDisposable
    {
        private ConnectionState _state;

        protected GameConnection()
        {
            _state = ConnectionState.Uninitialized;
        }

        /// <summary>
        /// By default a connection has no player network id; subclasses may override this.
        /// </summary>
        public virtual int? PlayerNetworkId
        {
            get { return null; }
        }

        public virtual ConnectionState State
        {
            get { return _state; }
            set
            {
                // The equality guard stops repeated assignments from logging and queuing duplicate
                // change events.
                if (_state != value)
                {
                    _state = value;
                    Config.Instance.Log.DebugFormat("Game connection state: {0}", State);
                    EventManager.Instance.Queue(new GameConnectionStateChangedEvent(this));
                }
            }
        }

        public abstract void Start();
        public abstract void Stop();
        public abstract void Close();
        public abstract int GetScoringMasterId();
        public abstract void ClearScoringMaster();
        public abstract bool IsRoomStateChanged();
        public abstract void SyncPlayerProperties();
        public abstract void Notify(byte eventCode, IDictionary data, bool reliable = true, bool sendAll = false);
        public abstract void Service();

        public void Dispose()
        {
            Close();
        }
    }
}
