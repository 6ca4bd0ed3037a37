/*
 * Holds the client's process-wide settings in one Config object, which the static constructor
 * creates and Instance exposes. Any later construction throws because Instance is already set.
 * Most settings are plain properties filled in by startup code. The logger and the JSON converter
 * fall back to shared defaults when unset: a logger that discards everything and a converter that
 * throws NotImplementedException. Setting a non-empty PhotonAddress writes the new value to that
 * logger.
 */
using Ralvitra.Services.Model;
using Ralvitra.Services.Model.DemoZone;

namespace Ralvitra.Client
{
    [System.Diagnostics.DebuggerStepThrough]
    public class Config
    {
        private ILogger _log;
        private IJsonConverter _jsonConverter;
        private string _photonAddress;

        public static Config Instance { get; private set; }

        static Config()
        {
            Instance = new Config();
        }

        public Config()
        {
            // The static constructor runs this while Instance is still null, so only that first
            // call passes and every later `new Config()` throws.
            if (Instance != null)
                throw new System.ApplicationException("Config already initialized");

            // Until startup code assigns Platform, IsWebGl reads false because Undefined is not
            // WebGl.
            Platform = UnityPlatformType.Undefined;
            RequestTimeout = 15;
            IsEditor = false;
        }

        public bool IsEditor { get; set; }

        public bool IsDebugPage { get; set; }

        public bool IsMobile { get; set; }

        public bool IsWebGl
        {
            get { return Platform == UnityPlatformType.WebGl; }
        }

        public string PhotonKey { get; set; }

        public string ApiUrl { get; set; }

        public bool IsSteamBuild { get; set; }

        public long SteamId { get; set; }

        public UnityPlatformType Platform { get; set; }

        public PlayMode PlayMode { get; set; }

        public string PhotonAppId { get; set; }

        public string PhotonAddress
        {
            get { return _photonAddress; }
            set
            {
                // Null or empty values are ignored, which keeps the previous address and skips the
                // change log.
                if (string.IsNullOrEmpty(value))
                    return;


                _photonAddress = value;
                OnPhotonAddressChanged();
            }
        }

        public string ServerInstallation { get; set; }

        public int RequestTimeout { get; set; }

        /// <summary>
        /// Nothing is stored here; each read returns whatever Model.Instance is at that moment.
        /// </summary>
        public Model Model { get { return Model.Instance; } }

        /// <summary>
        /// Фабрика возвращает реализацию интерфейса соединения с игровым сервером
        /// </summary>
        public GameConnectionFactory ConnectionFactory { get; set; }

        /// <summary>
        /// Фабрика возвращает реализацию провайдера состояния игры
        /// </summary>
        public GameStateProviderFactory StateProviderFactory { get; set; }



        private void OnPhotonAddressChanged()
        {
            Log.Debug("<color=yellow>OnPhotonAddressChanged </color> <color=magenta>" + PhotonAddress + "</color>");
        }

        public IJsonConverter JsonConverter
        {
            // Never returns null. When no converter was assigned, the shared default throws
            // NotImplementedException on every call, so serialization fails loudly until a real
            // converter is set.
            get { return _jsonConverter ?? JsonConverterNotImplemented.Instance; }
            set { _jsonConverter = value; }
        }

        public ILogger Log
        {
            // Never returns null. When no logger was assigned, callers get one that discards every
            // message and can log without null checks.
            get { return _log ?? EmptyLogger.Instance; }
            set { _log = value; }
        }
    }
}
