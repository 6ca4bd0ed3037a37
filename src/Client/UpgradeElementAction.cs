/*
 * In Setup mode only, fetches an element's manifests from the API and moves model elements of the
 * same public element and type, but a different element id, onto the fetched manifest. Execute
 * returns without a request in other modes. If any element was upgraded, a ModelEmptyEvent and
 * then a ModelLoadedEvent are sent; otherwise a warning is logged. Request failures are only
 * logged.
 */
using System;
using System.Linq;
using Ralvitra.Client.Extensions;
using Ralvitra.Services.Model;

namespace Ralvitra.Client
{
    internal class UpgradeElementAction
    {
        #region attributes

        /// <summary>
        /// Held as a long, widened from the int argument, and compared with manifest element ids.
        /// </summary>
        private readonly long _elementId;
        private readonly Model _model;

        #endregion

        #region constructors

        public UpgradeElementAction(Model model, int elementId)
        {
            this._model = model;
            this._elementId = elementId;
        }

        #endregion

        #region operations

        public void Execute()
        {
            if (this._model.Mode != ModelMode.Setup)
                return;

            this.UpgradeElement();
        }

        private void UpgradeElement()
        {
            var client = ApiExtension.ElementById(_elementId);
            client.OnComplete += ElementById_OnComplete;
            client.OnError += ElementById_OnError;
            client.Execute();
        }

        private void ElementById_OnComplete(object sender, EventArgs e)
        {
            IWebClient client = (IWebClient)sender;
            Config.Instance.Log.DebugFormat("Upgrading elements to '{0}'..", this._elementId);

            ApiResponse response = client.Result<ApiResponse>();
            int upgradedElements = 0;
            // A null response or an empty manifest list upgrades nothing and ends in the warning
            // below.
            if (response != null && response.Manifest != null && response.Manifest.Length > 0)
            {
                foreach (ManifestInfo manifest in response.Manifest)
                {
                    // Deck manifests and manifests for other element ids are skipped, so only this
                    // element's own manifest is used.
                    if (manifest.ElementType == Services.Model.GameElements.GameElementType.Decks) //skip decks
                        continue;

                    if (manifest.ElementId != this._elementId)
                        continue;

                    // An Unknown representation queues both error events and changes no element;
                    // unless another manifest upgrades something, the no-upgrade warning is logged
                    // as well.
                    if (manifest.Representation == RepresentationType.Unknown)
                    {
                        Config.Instance.Log.Error(string.Format("Failed to upgrade setup element: element manifest is empty. ElementId: '{0}'", this._elementId), client.Error);
                        EventManager.Instance.Queue(new Model.Events.CreateSetupElementErrorEvent(this._elementId, this._model.CurrentPlayer));

                        EventManager.Instance.Queue(new Model.Events.SystemNotificationEvent(Model.SystemNotificationCode.ErrorAddingAsElementIsPublishing));
                    }
                    else
                    {
                        // Example: with a fetched manifest for element id 12, elements on id 9 of
                        // the same public element and type are upgraded, while those already on 12
                        // are left alone.
                        foreach (Element element in this._model.Elements.Where(me =>
                            me.Manifest.PublicElementId == manifest.PublicElementId &&
                            me.Manifest.ElementId != manifest.ElementId &&
                            me.Manifest.ElementType == manifest.ElementType))
                        {
                            long oldId = element.Manifest.ElementId;
                            element.SetManifest(manifest);
                            // Magnetic points are derived again from the new manifest so they
                            // match it.
                            element.MagneticPoints = Utils.GetMagneticPoints(manifest);
                            upgradedElements++;
                            Config.Instance.Log.DebugFormat("Element '{0}' successfully upgraded from '{1}' to '{2}'", element.Id, oldId, manifest.ElementId);
                        }
                    }
                }
            }

            if (upgradedElements > 0)
            {
                Config.Instance.Log.DebugFormat("Successfully upgraded '{0}' element(s).", upgradedElements);

                // The empty event goes through Raise and the loaded event through Queue.
                EventManager.Instance.Raise(new Model.Events.ModelEmptyEvent(this._model, this._model.CurrentPlayer));
                EventManager.Instance.Queue(new Model.Events.ModelLoadedEvent(this._model, this._model.CurrentPlayer));
            }
            else
                Config.Instance.Log.WarnFormat("There is no element(s) to upgrade. ElementId: '{0}'.", this._elementId);
        }

        private void ElementById_OnError(object sender, EventArgs e)
        {
            IWebClient client = (IWebClient)sender;
            Config.Instance.Log.Error(string.Format("Failed to load element for upgrading. ElementId: '{0}'", this._elementId), client.Error);
        }

        #endregion

        /// <summary>
        /// Only the manifest list is read from the reply.
        /// </summary>
        private class ApiResponse
        {
            public ManifestInfo[] Manifest { get; set; }
        }
    }
}
