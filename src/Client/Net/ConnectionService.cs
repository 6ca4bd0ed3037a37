/*
 * Keeps the game connection and the server session alive while the model is in game or demo-game
 * mode. Update is called repeatedly: it first services the connection and reacts to its state,
 * then pings the session every few minutes. A disconnect opens a 20-second window, and the
 * connection is recreated on each pass that still sees it disconnected. After the window closes it
 * raises ReconnectFailed and waits for Reconnect or a rejoin. The flags _handleDisconnect and
 * _reconnectTimeout carry this state between calls.
 */
using System;
using Ralvitra.Client.Extensions;
using Ralvitra.Services.Model;
using System.Linq;

namespace Ralvitra.Client.Net
{
    internal class ConnectionService
    {
        private readonly Model _model;
        private int _lastPingMilliseconds;
        private const float PingThreshold = 180000; //3 min
        private const float TimeToReconnect = 20000; // 20 sec

        /// <summary>
        /// Tick at which the current disconnect was first handled; the reconnect window is measured
        /// from here.
        /// </summary>
        private float _reconnectTimer = 0f;
        /// <summary>
        /// True from the first handled disconnect until the connection reaches Joined again.
        /// </summary>
        private bool _handleDisconnect;
        /// <summary>
        /// True once the reconnect window has run out; while it is set, further Disconnected states
        /// are ignored.
        /// </summary>
        private bool _reconnectTimeout;

        public ConnectionService(Model model)
        {
            _handleDisconnect = false;
            _reconnectTimeout = false;
            _model = model;
        }

        /// <summary>
        /// The session is closed first because that uses the API; the connection is disposed and
        /// cleared afterwards.
        /// </summary>
        public void Terminate()
        {
            CloseSession();
            CloseConnection();
        }

        /// <summary>
        /// The connection is serviced before the session ping on every pass.
        /// </summary>
        public void Update()
        {
            UpdatePhotonConnection();
            UpdateSession();
        }

        private void CloseSession()
        {
            if (_model.Mode == ModelMode.Game || _model.Mode == ModelMode.DemoGame)
            {
                try
                {
                    // Only a player with a positive id has a server session to close; any
                    // exception is caught, so Terminate still reaches CloseConnection.
                    if (_model.CurrentPlayer.Id > 0)
                        ApiExtension.CloseSession().Execute();
                }
                catch (Exception)
                {
                }
            }
        }

        private void UpdateSession()
        {
            if (_model.Mode == ModelMode.Game || _model.Mode == ModelMode.DemoGame)
            {
                #region Ping server
                int currentMilliseconds = Utils.CurrentMilliseconds();
                // Abs also fires the ping if the millisecond counter has gone backwards. The last-ping
                // value starts at 0, so the first ping comes once the machine has been up that long.
                if (Math.Abs(currentMilliseconds - _lastPingMilliseconds) > PingThreshold)
                {
                    _lastPingMilliseconds = currentMilliseconds;

                    try
                    {
                        // Exceptions from the ping are caught and do not leave Update.
                        if (_model.CurrentPlayer != null && _model.CurrentPlayer.Id > 0)
                            ApiExtension.PingSession().Execute();
                    }
                    catch (Exception)
                    {
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Only sets the state; the next Update then handles it like any other disconnect.
        /// </summary>
        public void Disconnect()
        {
            var con = _model.Connection;
            con.State = ConnectionState.Disconnected;
        }

        private void UpdatePhotonConnection()
        {
            if (_model.Mode == ModelMode.Game || _model.Mode == ModelMode.DemoGame) 
            {
                GameConnection con = _model.Connection;
                // Both states stay Uninitialized when there is no connection, and the check below
                // turns that into an early return.
                ConnectionState preConnState = ConnectionState.Uninitialized;
                ConnectionState newConnectionState = ConnectionState.Uninitialized;

                if (con != null)
                {
                    preConnState = con.State;
                    // The state is read before and after Service, so a transition made during this
                    // pass can be detected.
                    con.Service();
                    newConnectionState = con.State;
                }

                if (newConnectionState == ConnectionState.Uninitialized)
                    return;

                switch (newConnectionState)
                {
                    case ConnectionState.Disconnected:
                        // Once the window has expired, disconnects are ignored until Reconnect or
                        // a successful join clears the flag.
                        if (_reconnectTimeout)
                            return;

                        Config.Instance.Log.DebugFormat("<color=magenta>Client disconnected</color>");

                        int currentMilliseconds = Utils.CurrentMilliseconds();
                        // Example: the first disconnect is seen at tick 1000 with the flag not yet
                        // set, so the connection is recreated. Still disconnected at 15000: 14000
                        // is under 20000, so it is recreated again. At 22000, 21000 is not under
                        // 20000, so the attempt ends with ReconnectFailed.
                        bool isBadNetwork = (!_handleDisconnect
                            || currentMilliseconds - _reconnectTimer < TimeToReconnect);

                        // Only the first pass of a disconnect raises Disconnected and starts the
                        // timer.
                        if (!_handleDisconnect)
                            HandleDisconnect();

                        if (isBadNetwork)
                        {
                            RecreateConnection();
                        }
                        else
                        {
                            _reconnectTimeout = true; // don't handle disconnect until the time will be expired
                            EventManager.Instance.Raise(new Model.Events.ConnectionStateNotificationEvent(
                                Model.ConnectionNotification.ReconnectFailed));
                        }

                        break;
                    case ConnectionState.Joined:
                        // Joined after a handled disconnect counts as a reconnect. Reload runs
                        // only when the connection reports that the room state changed in the
                        // meantime; otherwise the lighter ReconnectedLite notice is raised.
                        if (_handleDisconnect) // reconnected
                        {
                            if (con == null)
                                return;

                            if (con.IsRoomStateChanged())
                            {
                                EventManager.Instance.Raise(new Model.Events.ConnectionStateNotificationEvent(Model.ConnectionNotification.Reconnected));
                                _model.Reload();
                            }
                            else
                                EventManager.Instance.Raise(new Model.Events.ConnectionStateNotificationEvent(Model.ConnectionNotification.ReconnectedLite));
                        }
                        else
                        {
                            // Connected is raised only on the transition into Joined, not on every
                            // pass that stays joined.
                            if (preConnState != ConnectionState.Joined)
                                EventManager.Instance.Raise(new Model.Events.ConnectionStateNotificationEvent(Model.ConnectionNotification.Connected));
                        }

                        // Joining ends any reconnect attempt, so both flags are cleared.
                        _reconnectTimeout = false;
                        _handleDisconnect = false;

                        break;
                }
            }
        }

        /// <summary>
        /// Manual retry, allowed only while the connection is disconnected. It clears the timeout,
        /// restarts the 20-second window and recreates the connection right away.
        /// </summary>
        public void Reconnect()
        {
            if (_model != null && _model.Connection != null && _model.Connection.State == ConnectionState.Disconnected)
            {
                _reconnectTimeout = false;
                HandleDisconnect();
                RecreateConnection();
            }
        }

        private void HandleDisconnect()
        {
            if (_model == null)
                return;

            EventManager.Instance.Raise(new Model.Events.ConnectionStateNotificationEvent(
                Model.ConnectionNotification.Disconnected));

            // The master flag is dropped only when at least one other player in the list is
            // online; a player alone keeps it.
            if (_model.CurrentPlayer != null)
            {
                // in cases of disconnect - player must ask for master client transfer
                if (_model.Players.Count > 1 && _model.Players.Where(e => e != _model.CurrentPlayer).Any(e => e.IsOnline))
                    _model.CurrentPlayer.IsMaster = false;
            }

            // Set after the events are raised; the reconnect window starts at this tick.
            _handleDisconnect = true;
            _reconnectTimer = Utils.CurrentMilliseconds();
        }

        private void CloseConnection()
        {
            if (_model.Connection != null)
            {
                _model.Connection.Dispose();
                _model.Connection = null;
            }
        }

        /// <summary>
        /// Disposes any old connection, builds a new one from the configured factory and starts it;
        /// exceptions are caught, so Update carries on.
        /// </summary>
        private void RecreateConnection()
        {
            Config.Instance.Log.Error("RecreateConnection ");

            try
            {
                if (_model.Connection != null) 
                    _model.Connection.Dispose();

                _model.Connection = Config.Instance.ConnectionFactory.Create(_model);
                _model.Connection.Start();
            }
            catch (Exception)
            {
            }
        }
    }
}
