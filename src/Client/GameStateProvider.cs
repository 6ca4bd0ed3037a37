/*
 * Declares the saved-state data (element setups, turn-based current player and camera settings per
 * color). It also declares an abstract disposable provider that returns this data and exposes the
 * configured JSON converter.
 */
using System;
using System.Collections.Generic;
using Ralvitra.Services.Model;

namespace Ralvitra.Client
{
    public class LocalSaveState
    {
        public List<ElementSetupState> Elements;
        public SeatColor TurnbasedCurrentPlayer;
        public Dictionary<SeatColor, CameraSettings[]> CameraSerttings;
    }


    public abstract class GameStateProvider : IDisposable
    {
        public IJsonConverter Converter
        {
            get { return Config.Instance.JsonConverter; }
        }

        public abstract LocalSaveState GetState();

        public abstract void Dispose();
    }

}
