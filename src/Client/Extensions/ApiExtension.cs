/*
 * Builds REST requests to the backend: most methods join Config.Instance.ApiUrl with a resource
 * path, sometimes a query string, and pass that URL, an optional anonymous-object body and a
 * caller tag to WebClientFactory.Instance.Get or Post, returning the IWebClient the factory gives
 * back. No method here reads a response; the nested classes are plain data shapes, some used as
 * request bodies (TrackTimeRequest, UserTimeInfo, SetupSettings). Some calls also read shared
 * singletons: Model.Instance for the session ping and close bodies, and Config.Instance.Platform
 * and IsMobile for manifest and start routes. Methods declared with `this long` can be called on
 * the id, as tableId.JoinSeat(2).
 */
using System.Globalization;

using Ralvitra.Services.Model;
using Ralvitra.Services.Model.GameElements;
using Ralvitra.Services.Model.Statistic;

namespace Ralvitra.Client.Extensions
{
    public static class ApiExtension
    {
        /// <summary>
        /// Sends the credentials in the POST body as login and password fields, not in the URL;
        /// only SessionType.Client goes into the query string as sessionType. The tag is handed to
        /// the factory unchanged.
        /// </summary>
        public static IWebClient Login(string login, string password, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "auth/credentials?sessionType=" + SessionType.Client,
                new { login = login, password = password },
                tag);
        }

        /// <summary>
        /// Posts with a null body; the route alone asks for a demo registration.
        /// </summary>
        public static IWebClient CreateDemoLogin(object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "users/registerdemo",
                null, 
                tag);
        }

        /// <summary>
        /// The body comes from Model.Instance: its Mode, and its ContentId or 0 when ContentId has
        /// no value, so a model without content pings with ContentId 0.
        /// </summary>
        public static IWebClient PingSession(object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "/users/current/session/ping",
                                                  new { Mode = Model.Instance.Mode,
                                                        ContentId = Model.Instance.ContentId.HasValue ? Model.Instance.ContentId.Value : 0 },
                                                  tag);
        }

        /// <summary>
        /// Sends the same Mode/ContentId body as PingSession, to the session close route instead.
        /// </summary>
        internal static IWebClient CloseSession(object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "/users/current/session/close",
                                                  new { Mode = Model.Instance.Mode,
                                                        ContentId = Model.Instance.ContentId.HasValue ? Model.Instance.ContentId.Value : 0 },
                                                  tag);
        }

        /// <summary>
        /// Puts SessionType.Client in the path itself and posts no body.
        /// </summary>
        public static IWebClient AttachSession(object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "security/session/attach/" + SessionType.Client,
                                                  null,
                                                  tag);
        }

        /// <summary>
        /// Unlike most GETs here, which pass only the URL and tag, this passes two extra true flags
        /// to the factory's Get.
        /// </summary>
        public static IWebClient CurrentUser(object tag = null)
        {
            return WebClientFactory.Instance.Get(Config.Instance.ApiUrl + "users/me",
                tag,
                true,
                true);                
        }

        /// <summary>
        /// Uses public fields rather than properties; holds the session ids, user name and a
        /// session options string.
        /// </summary>
        public class LoginResponse
        {
            public string SessionId;
            public string UserName;
            public string PermanentSessionId;
            public string SessionOptions;
        }

        /// <summary>
        /// Request body for TrackTime; a null or empty Users array makes TrackTime send nothing.
        /// </summary>
        public class TrackTimeRequest
        {
            public UserTimeInfo[] Users { get; set; }
        }

        /// <summary>
        /// One user's tracked time; Minutes is a double, so fractional minutes are kept.
        /// </summary>
        public class UserTimeInfo
        {
            public int UserId { get; set; }
            public double Minutes { get; set; }
            public string Platform { get; set; }
        }

        /// <summary>
        /// Extension on the player id: 42L.PlayerById() issues GET users/42.
        /// </summary>
        internal static IWebClient PlayerById(this long playerId, object tag = null)
        {
            return WebClientFactory.Instance.Get(Config.Instance.ApiUrl + "users/" + playerId,
                tag); 
        }

        /// <summary>
        /// The ids travel in the POST body under PlayersId instead of the URL, so any number of ids
        /// fits one request.
        /// </summary>
        public static IWebClient PlayersById(long[] playersId, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "users",
                new { PlayersId = playersId },
                tag);
        }

        public class CurrentUserResponse
        {
            public bool IsAuthenticated { get; set; }

            /// <summary>
            /// Nullable, so a reply can carry no user id.
            /// </summary>
            public int? UserId { get; set; }

            public string DisplayName { get; set; }

            public string AvatarUri { get; set; }

            public string Email { get; set; }

            public string Language { get; set; }
        }

        /// <summary>
        /// Public user data for one player: id, display name and avatar URI.
        /// </summary>
        public class TablePlayer
        {
            public int UserId { get; set; }

            public string DisplayName { get; set; }

            public string AvatarUri { get; set; }
        }

        /// <summary>
        /// GETs the element's manifest at elements/{id}/manifest, with no platform query.
        /// </summary>
        internal static IWebClient ElementById(long elementId, object tag = null)
        {
            return WebClientFactory.Instance.Get(Config.Instance.ApiUrl + "elements/" + elementId + "/manifest",
                tag);            
        }

        /// <summary>
        /// Adds Config.Instance.Platform as the Platform query, so the manifest asked for depends
        /// on the running platform.
        /// </summary>
        internal static IWebClient SetupById(long setupId, object tag = null)
        {
            var q = "?Platform=" + Config.Instance.Platform;
            return WebClientFactory.Instance.Get(Config.Instance.ApiUrl + "setups/" + setupId + "/manifest" + q,
                tag);            
        }

        /// <summary>
        /// Chooses the route by Config.Instance.IsMobile.
        /// </summary>
        internal static IWebClient TableById(long tableId, object tag = null)
        {
            // On mobile the table id is used in the setups manifest.json path, with no Platform
            // query; otherwise it reads tables/{id}/party/current/manifest?Platform={Config
            // platform}.
            if (Config.Instance.IsMobile)
                return WebClientFactory.Instance.Get(Config.Instance.ApiUrl + "setups/" + tableId + "/manifest.json",
                    tag);
            
            var q = "?Platform=" + Config.Instance.Platform;
            return WebClientFactory.Instance.Get(Config.Instance.ApiUrl + "tables/" + tableId + "/party/current/manifest" + q,
                tag);
        }

        /// <summary>
        /// Starts the current party of the table with a Platform query.
        /// </summary>
        internal static IWebClient StartGameParty(long tableId, object tag = null)
        {
            var q = "?Platform=" + Config.Instance.Platform;

            // Overwrites the query on mobile, so table 42 on mobile posts to
            // tables/42/party/current/start?Platform=iOS whatever Config.Instance.Platform holds.
            if (Config.Instance.IsMobile)
                q = "?Platform=iOS";

            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/party/current/start" + q,
                null,
                tag);
        }

        /// <summary>
        /// Sends the Platform query like StartGameParty but has no mobile override.
        /// </summary>
        internal static IWebClient ResetGameParty(long tableId, object tag = null)
        {
            var q = "?Platform=" + Config.Instance.Platform;
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/party/current/reset" + q,
                null,
                tag);
        }

        /// <summary>
        /// Posts with no body and no Platform query; FinishGameParty follows the same pattern.
        /// </summary>
        internal static IWebClient PauseGameParty(this long tableId, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/party/current/pause",
                null,
                tag);
        }

        internal static IWebClient FinishGameParty(this long tableId, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/party/current/finish",                
                null,
                tag);
        }

        /// <summary>
        /// Sends the final scores in the body under Scores, to the finish/confirm sub-route of the
        /// current party.
        /// </summary>
        public static IWebClient ConfirmFinishGameParty(this long tableId, GamePartyScore[] scores, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/party/current/finish/confirm",
                new { Scores = scores },
                tag);
        }

        /// <summary>
        /// Targets the table's abandon route, not the party/current path used by the other party
        /// calls.
        /// </summary>
        internal static IWebClient AbandonGameParty(long tableId, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/abandon",                
                null,
                tag);
        }

        /// <summary>
        /// Asks the backend to suggest a game server for a setup or a table; postObject becomes the
        /// body and may be null.
        /// </summary>
        internal static IWebClient GetServerUrl(ModelMode mode, long id, object postObject = null, object tag = null)
        {
            // Only ModelMode.Setup uses the setups route; every other mode, including Game, Demo
            // and Undefined, treats id as a table id.
            if (mode == ModelMode.Setup)
                return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "setups/" + id + "/gameserver/suggest", postObject, tag);
            else
                return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + id + "/gameserver/suggest", postObject, tag);
        }

        /// <summary>
        /// Friend changes carry the user id in the path and post no body; RemoveFriend mirrors
        /// this.
        /// </summary>
        internal static IWebClient AddFriend(long userId, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "friends/add/" + userId,
                null, 
                tag);
        }

        internal static IWebClient RemoveFriend(long userId, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "friends/remove/" + userId,
                null, 
                tag);
        }

        /// <summary>
        /// Friends are fetched per table, by table id.
        /// </summary>
        public static IWebClient GetFriends(long tableId, object tag = null)
        {
            return WebClientFactory.Instance.Get(Config.Instance.ApiUrl + "tables/" + tableId + "/friends",
                tag);
        }

        /// <summary>
        /// Posts no body; the route alone asks for a new element in the current party.
        /// </summary>
        internal static IWebClient CreateGamePartyElement(long tableId, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/party/current/elements/create",
                null,
                tag);
        }

        /// <summary>
        /// Both the table id and the element id go into the path.
        /// </summary>
        internal static IWebClient RemoveGamePartyElement(long tableId, long elementId, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/party/current/elements/" + elementId + "/remove",
                null,
                tag);
        }

        /// <summary>
        /// Wraps the single state in a one-element array and delegates, so both calls send the same
        /// States body.
        /// </summary>
        internal static IWebClient UpdateGamePartyElement(long tableId, ElementPartyState state, object tag = null)
        {
            return UpdateGamePartyElements(tableId, new ElementPartyState[] { state }, tag);
        }

        /// <summary>
        /// The states array is sent as given, under States, with no check for null or empty.
        /// </summary>
        internal static IWebClient UpdateGamePartyElements(this long tableId, ElementPartyState[] states, object tag = null)
        {            
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/party/current/state/update",
                new { States = states },
                tag);
        }

        /// <summary>
        /// Two setup flags, sent as the Settings part of the SaveSetup body.
        /// </summary>
        internal class SetupSettings
        {
            public bool AllowHand { get; set; }
            public bool AllowDecks { get; set; }
        }

        /// <summary>
        /// One POST carries settings, element states, seats, the zero-camera string and the publish
        /// flag; publish defaults to false, so a plain call saves without publishing.
        /// </summary>
        internal static IWebClient SaveSetup(this long setupPublicId, SetupSettings settings, ElementSetupState[] elements, SeatState[] seats, string zeroCamera, bool publish = false, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "setups/" + setupPublicId + "/save",
                new { Settings = settings, Elements = elements, Seats = seats, Publish = publish, ZeroCamera = zeroCamera },
                tag);
        }

        /// <summary>
        /// Same pattern as CreateGamePartyElement but under setups, keyed by the setup's public id.
        /// </summary>
        internal static IWebClient CreateSetupElement(long setupPublicId, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "setups/" + setupPublicId + "/elements/create",
                null,
                tag);
        }

        /// <summary>
        /// The body labels the bytes as image/jpeg whatever they contain.
        /// </summary>
        public static IWebClient UpdateSetupPreview(long setupPublicId, byte[] setupPreview, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "setups/" + setupPublicId + "/preview",
                new { ImageType = "image/jpeg", Image = setupPreview },
                tag);
        }

        /// <summary>
        /// Takes no tag: passes a null tag and one true flag to the factory's Get.
        /// </summary>
        public static IWebClient GetAchievements()
        {
            return WebClientFactory.Instance.Get(Config.Instance.ApiUrl + "users/current/achievements/steam",
                                                 null,
                                                 true);
        }

        /// <summary>
        /// Takes no tag and calls Post with only the URL and the achievements body.
        /// </summary>
        public static IWebClient GrantAchievements(UserAchievement[] achievements)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "users/current/achievements/steam",
                                                  new { Achievements = achievements });
        }

        /// <summary>
        /// Seat position goes into the path: 42L.JoinSeat(2) posts to tables/42/seat/2/join.
        /// </summary>
        internal static IWebClient JoinSeat(this long tableId, int position, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/seat/" + position + "/join",
                null,
                tag);            
        }

        /// <summary>
        /// Removes a seat by position; AddSeat below takes no position, so the backend picks where
        /// the new seat goes.
        /// </summary>
        internal static IWebClient RemoveSeat(long tableId, int position, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/seat/" + position + "/remove",
                null,
                tag);
        }

        internal static IWebClient AddSeat(long tableId, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/seat/add",
                null,
                tag);
        }

        /// <summary>
        /// Seats and players are shuffled through separate routes; ShuffleTablePlayers posts to
        /// players/shuffle.
        /// </summary>
        internal static IWebClient ShuffleTableSeats(this long tableId, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/seats/shuffle",
                null,
                tag);
        }

        internal static IWebClient ShuffleTablePlayers(this long tableId, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/players/shuffle",
                null,
                tag);            
        }

        internal static IWebClient ExitGame(long tableId, int userId, object tag = null)
        {
            return null;
        }

        /// <summary>
        /// The mode enum is concatenated by name, so seat 1 of table 42 in Game mode posts to
        /// tables/42/seat/1/leave?mode=Game.
        /// </summary>
        internal static IWebClient LeaveSeat(this long tableId, int position, ModelMode mode, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/seat/" + position + "/leave?mode=" + mode,
                null,
                tag);
        }

        /// <summary>
        /// Hands the host role to the given user id through the delegatehost route.
        /// </summary>
        internal static IWebClient PromoteHost(long tableId, int userId, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/delegatehost/" + userId,
                null,
                tag);
        }

        /// <summary>
        /// Formats the id with the invariant culture, so group 5 always becomes groups/5 regardless
        /// of locale.
        /// </summary>
        public static IWebClient CatalogGroup(int groupId, object tag = null)
        {
            string qUrl = Config.Instance.ApiUrl + "groups" + "/" + groupId.ToString(CultureInfo.InvariantCulture);

            return WebClientFactory.Instance.Get(qUrl,
                                                 tag,
                                                 true,
                                                 false);
        }

        /// <summary>
        /// Lists catalog elements for one group type, with paging range, optional search text and
        /// type filter in the body; search defaults to null.
        /// </summary>
        public static IWebClient CatalogElements(ElementGroupType groupType, int from, int to, int? parentId, GameElementType[] filterByTypes, string search = null, object tag = null)
        {
            string qUrl = Config.Instance.ApiUrl + "elements/" + groupType;

            // The parent id is appended only when present: groupType My with parent 12 gives
            // elements/My/12, without a parent just elements/My.
            if (parentId.HasValue)
                qUrl = qUrl + "/" + parentId.Value.ToString(CultureInfo.InvariantCulture);

            return WebClientFactory.Instance.Post(qUrl, 
                new { From = from, To = to, Search = search, FilterByTypes = filterByTypes },
                tag,
                true,
                false);
        }

        /// <summary>
        /// The seat color is cast to int, so the path carries its number: Red on setup 15 gives
        /// setups/15/seat/2/camera/save.
        /// </summary>
        public static IWebClient SaveSeatCameraSettings(this long setupPublicId, SeatColor seatColor, string cameraSettings, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "setups/" + setupPublicId + "/seat/" + (int)seatColor + "/camera/save",
                new { CameraSettings = cameraSettings },
                tag);
        }

        /// <summary>
        /// Saves the current player's camera settings string for this table.
        /// </summary>
        public static IWebClient SavePlayerCameraSettings(this long tableId, string settings, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/players/current/cameras/save",
                new { CameraSettings = settings },
                tag);
        }

        /// <summary>
        /// Everything, including screenshot bytes and technical details, goes in one POST body.
        /// </summary>
        public static IWebClient SubmitBug(int userId, ModelMode mode, long contentId, string message, byte[] screenshot, string technicalDetails, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "support/bugs/submit",
                new { UserId = userId, Message = message, Screenshot = screenshot, Mode = mode, ContentId = contentId, TechnicalDetails = technicalDetails },
                tag);
        }

        /// <summary>
        /// The table id appears in both the path and the body; SendChatNotificationUserLeft does
        /// the same.
        /// </summary>
        internal static IWebClient SendChatNotificationUserEntered(this long tableId, string user, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/notifications/userenteredgame",
                new { TableId = tableId, User = user },
                tag);
        }

        internal static IWebClient SendChatNotificationUserLeft(long tableId, string user, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/notifications/userleftgame",
                new { TableId = tableId, User = user },
                tag);
        }

        /// <summary>
        /// Sends the sender's seat color with the message text.
        /// </summary>
        internal static IWebClient SendChatMessage(this long tableId, SeatColor color, string message, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/messages",
                new { TableId = tableId, Color = color, Message = message },
                tag);
        }

        /// <summary>
        /// One chat log entry; EntryType separates real messages from notifications, and
        /// TimestampUtc is in UTC.
        /// </summary>
        public class ChatMessage
        {
            public int Id { get; set; }

            public string UserDisplayName { get; set; }

            public int UserId { get; set; }

            public string Message { get; set; }

            public SeatColor Color { get; set; }

            public System.DateTime TimestampUtc { get; set; }

            public ChatEntryType EntryType { get; set; }
        }

        /// <summary>
        /// GETs the same messages route that SendChatMessage posts to.
        /// </summary>
        internal static IWebClient LoadChatLog(this long tableId, object tag = null)
        {
            return WebClientFactory.Instance.Get(Config.Instance.ApiUrl + "tables/" + tableId + "/messages",
                                                 tag);
        }

        /// <summary>
        /// Here the color travels in the body, unlike SaveSeatCameraSettings which puts it in the
        /// path as a number.
        /// </summary>
        internal static IWebClient ChangeSeatColor(this long tableId, int seatPosition, SeatColor color, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/seat/" + seatPosition + "/color",
                new { Color = color },
                tag);
        }

        /// <summary>
        /// Reports players' tracked time for the table's current party.
        /// </summary>
        public static IWebClient TrackTime(long tableId, TrackTimeRequest trackTimeRequest, object tag = null)
        {
            // Returns null and sends nothing when the request, its Users array or that array's
            // contents are missing, so callers must check for null.
            if (trackTimeRequest == null || trackTimeRequest.Users == null || trackTimeRequest.Users.Length == 0)
                return null;

            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "/tables/" + tableId + "/party/current/tracktime",
                trackTimeRequest,
                tag);
        }

        /// <summary>
        /// Sends seat position, status type, index and text in one body for the table's text
        /// status.
        /// </summary>
        internal static IWebClient SetTextStatus(long tableId, int seatPosition, TextStatusType statusType, int statusIndex, string statusText, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/textstatus",
                new { TableId = tableId, SeatPosition = seatPosition, StatusType = statusType, StatusIndex = statusIndex, StatusText = statusText },
                tag);
        }

        /// <summary>
        /// Sets whose turn it is by seat color; TurnbasedSetStep below sets the step index instead.
        /// </summary>
        internal static IWebClient TurnbasedSetTurn(this long tableId, SeatColor playerColor, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/party/current/turn",
                new { PlayerColor = playerColor },
                tag);
        }

        internal static IWebClient TurnbasedSetStep(long tableId, int stepIdx, object tag = null)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "tables/" + tableId + "/party/current/turnstep",
                new { StepIdx = stepIdx },
                tag);
        }

        /// <summary>
        /// Posts a Steam micro-transaction authorization result; isAuthorized is a byte sent as is,
        /// and there is no tag parameter.
        /// </summary>
        public static IWebClient MicroTxnAuthorizationResponse(byte isAuthorized, uint appId, ulong orderId)
        {
            return WebClientFactory.Instance.Post(Config.Instance.ApiUrl + "subscriptions/steam/finalize",
                new { IsAuthorized = isAuthorized, AppId = appId, OrderId = orderId });
        }
    }
}
