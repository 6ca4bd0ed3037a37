/*
 * Creates a deck through the master client so that all clients agree on its members. A client
 * calls Notify with a provisional deck, and the base class sends it as a request. On the master,
 * ResolveNotification checks that none of the listed elements is already in a pending deck,
 * controlled by another player, or bound to another deck. A failed check sends a rejection, which
 * makes the requester invalidate its local deck. A passing check marks the elements as in a
 * temporary deck and runs MasterRequestDeckIdAction. On an accepted response, other clients build
 * the deck locally while the requester validates its own.
 */
using System.Collections;
using System.Linq;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Notifications
{
    class MasterCreateDeckNotification : MasterNotificationBase
    {
        MasterCreateDeckNotification()
        {

        }
        #region INotificationHandler Members

        #region MasterNotificationBase

        #region Notification

        /// <summary>
        ///  gets notification code.
        /// </summary>
        public override NotificationCode Notification
        {
            get { return NotificationCode.MasterCreateDeck; }
        }

        #endregion

        /// <summary>
        /// Notifies all clients (including the sender) about creating a deck.
        /// </summary>
        /// <param name="deck">
        /// Deck that create with unique identifier than master is to resolve if. 
        /// </param>
        public void Notify(Deck deck)
        {
            // Needs the deck's model and connection; otherwise nothing is sent and no request is
            // made.
            if (deck == null || deck.Model == null || deck.Model.Connection == null)
                return;

            var parameters = new Hashtable(7);
            // ElementsToPop carries the member ids, while ElementId carries the deck's own id,
            // which receivers treat as temporary.
            parameters[(byte)NotificationParameterCode.ElementsToPop] = deck.DeckState.Elements;            
            parameters[(byte)NotificationParameterCode.ContainerBottomFace] = deck.State.BottomFace;
            
            Vector3 position = deck.State.Position;
            Vector3 rotation = deck.State.Rotation;
            parameters[(byte)NotificationParameterCode.ElementId] = deck.Id;                                    
            // Vectors travel as three-float arrays, and receivers rebuild them only when the array
            // has exactly three entries.
            parameters[(byte)NotificationParameterCode.ElementPosition] = new []{position.X, position.Y, position.Z};
            parameters[(byte)NotificationParameterCode.ElementRotation] = new[] { rotation.X, rotation.Y, rotation.Z };


            // NotifyMaster writes IsMasterResponse=false and RequesterId into this same Hashtable
            // before sending.
            NotifyMaster(deck.Model, parameters);
        }


        #region OnInitialRequest

        public override void OnInitialRequest(Model model, Player player, IDictionary data)
        {
            int[] elementIds = (int[])data[(byte)NotificationParameterCode.ElementsToPop];
            if (elementIds == null || elementIds.Length == 0)
                return;

            Element[] elements = model.ElementsById(elementIds);
            if (elements.Length < 1)
                return;
        }

        #endregion

        #region OnNotificationRejected

        /// <summary>
        /// Called only on the requesting client, because the base class runs rejections only when
        /// the requester is the current player. The temporary deck id names the local deck to undo.
        /// </summary>
        protected override void OnNotificationRejected(Model model, Player player, IDictionary data)
        {
            int deckTemporaryId = (int)data[(byte)NotificationParameterCode.ElementId];
            model.InvalidateLocalDeck(deckTemporaryId);
        }

        #endregion

        #region OnNotificationAccepted

        /// <summary>
        /// Runs on every client that receives an accepted response, including the master, through
        /// the direct call in NotifyResolvedByMaster.
        /// </summary>
        protected override void OnNotificationAccepted(Model model, Player player, IDictionary data)
        {
            if (model == null || player == null)
                return;
            if (data == null || data.Count == 0)
                return;

            int requestPlayerId = (int) data[(byte) NotificationParameterCode.RequesterId];

            Player requester = model.PlayerById(requestPlayerId);
            if (requester == null)
                return;


            // Both ids go on to CreateLocalDeck or ValidateLocalDeck, depending on who requested
            // the deck.
            int temporaryId = (int)data[(byte)NotificationParameterCode.ElementId];
            int callerId = (int)data[(byte)NotificationParameterCode.CallerId];

            if (model.CurrentPlayer == null)
                return;

            Config.Instance.Log.Debug(string.Format("MCD Notification: OnNotificationAccepted, deck id '{0}', deck owner '{1}', current player '{2}'.", temporaryId, requestPlayerId, model.CurrentPlayer.Id));
            // Clients other than the requester build the deck from the sent data. The requester
            // already has the deck and only validates it with the ids from the response.
            if (requestPlayerId != model.CurrentPlayer.Id) //Creating on other side
            {
                Config.Instance.Log.Debug("MCD Notification: Creating deck on a remote client");


                // Position and rotation stay null when the array is missing or not exactly three
                // long, and CreateLocalDeck receives that null.
                Vector3 position = null;
                var p = (float[]) data[(byte)NotificationParameterCode.ElementPosition];
                if (p != null && p.Length == 3)
                    position = new Vector3(p[0], p[1], p[2]);
               
                Vector3 rotation = null;
                var r = (float[])data[(byte)NotificationParameterCode.ElementRotation];
                if (r != null && r.Length == 3)
                    rotation = new Vector3(r[0], r[1], r[2]);

                model.CreateLocalDeck(temporaryId,
                                 callerId,
                                 (int[])data[(byte)NotificationParameterCode.ElementsToPop],
                                 position,
                                 rotation, 
                                 (byte)data[(byte)NotificationParameterCode.ContainerBottomFace],
                                 requester);
            }
            else //validating from master side
            {
                Config.Instance.Log.Debug("MCD Notification: Validating deck on local client");

                model.ValidateLocalDeck(temporaryId, callerId);
            }
        }

        #endregion

        #endregion

        #endregion



        #region MasterNotificationBase

        #region ResolveNotification



        /// <summary>
        /// Runs on the master and returns false at once without content or master status. Every
        /// element is checked even after one fails, so each is logged. It returns false on every
        /// path, so the base Handle never sends its automatic acceptance. Rejections are sent from
        /// here through SendMasterResponse, and the accepted path continues in
        /// MasterRequestDeckIdAction.
        /// </summary>
        protected override bool ResolveNotification(Model model, Player player, IDictionary data)
        {
            if (!model.ContentId.HasValue || !model.CurrentPlayer.IsMaster)
                return false;

            int requester = (int)data[(byte)NotificationParameterCode.RequesterId];

            int deckTemporaryId = (int)data[(byte)NotificationParameterCode.ElementId];
            int[] elementIds = (int[])data[(byte)NotificationParameterCode.ElementsToPop];

            // data integrity
            Config.Instance.Log.Debug(string.Format("MCD Notification: Resolve Notification (on master), deck id '{0}', creator '{1}', current player '{2}'.", deckTemporaryId, requester, model.CurrentPlayer.Id));

            // An empty member list returns false without sending any response.
            if (elementIds == null || elementIds.Length == 0)
                return false;

            Element[] elements = model.ElementsById(elementIds);
            bool isResolved = true;
            foreach (Element element in elements)
            {
                Config.Instance.Log.Debug(string.Format("MCD Notification: Resolve deck element, element id '{0}', controlled by '{1}', deck id '{2}'.", element.Id, element.ControlledBy, element.State.DeckId));
                // For example, with requester 3 and deck 10, a single element controlled by player
                // 5, with DeckId 8, or already in a temporary deck fails the whole request.
                // Uncontrolled elements with no deck pass.
                if (element.IsInTempDeck
                    || (element.ControlledBy.HasValue && element.ControlledBy.Value != requester)
                    || (element.State.DeckId.HasValue && element.State.DeckId.Value != deckTemporaryId))
                    isResolved = false;
            }


            if (isResolved)
            {
                Vector3 position = null;
                var p = (float[])data[(byte)NotificationParameterCode.ElementPosition];
                if (p != null && p.Length == 3)
                    position = new Vector3(p[0], p[1], p[2]);

                Vector3 rotation = null;
                var r = (float[])data[(byte)NotificationParameterCode.ElementRotation];
                if (r != null && r.Length == 3)
                    rotation = new Vector3(r[0], r[1], r[2]);

                byte bottomFace = (byte)data[(byte)NotificationParameterCode.ContainerBottomFace];
                                   
                // Setting IsInTempDeck makes later requests listing these elements fail the check
                // above while the flag stays set.
                foreach (Element element in elements)
                    element.IsInTempDeck = true;

                new MasterRequestDeckIdAction(data, model, deckTemporaryId, elementIds, position, rotation, bottomFace, player).Execute();                
            }
            else
            {
                Config.Instance.Log.DebugFormat("MCD Notification (on Master): Can`t resolve new deck with temporary id '{0}'.", deckTemporaryId);
                SendMasterResponse(model, player, data, false);
            }

            return false;
        }
        #endregion

        #region SendMasterResponse
        /// <summary>
        /// Only the master sends; any other client returns silently. NotifyResolvedByMaster both
        /// broadcasts the answer and applies it locally.
        /// </summary>
        public void SendMasterResponse(Model model, Player player, IDictionary data, bool accepted)
        {
            if (model.CurrentPlayer == null || !model.CurrentPlayer.IsMaster)
                return;

            int requester = (int)data[(byte)NotificationParameterCode.RequesterId];
            int deckTemporaryId = (int)data[(byte)NotificationParameterCode.ElementId];

            Config.Instance.Log.Debug(string.Format("MCD Notification: Send Master Response (on master), deck id '{0}', creator '{1}', current player '{2}', accepted '{3}'.", deckTemporaryId, requester, model.CurrentPlayer.Id, accepted));

            NotifyResolvedByMaster(model, player, data, accepted);

        }
        #endregion

        #endregion

        /// <summary>
        /// The instance.
        /// </summary>
        public static readonly MasterCreateDeckNotification Instance = new MasterCreateDeckNotification();
    }
}
