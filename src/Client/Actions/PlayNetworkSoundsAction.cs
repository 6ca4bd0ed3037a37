/*
 * Forwards a sound alias, the model and a set of elements to the network sound notification;
 * nothing is checked or changed locally, and null arguments are passed on as given.
 */
using Ralvitra.Client.Notifications;
using Model = Ralvitra.Client.Model;

namespace Ralvitra.Client.Actions
{
    class PlayNetworkSoundsAction
    {
        private readonly Model _model;
        private readonly Element[] _elements;
        private readonly string _alias;

        public PlayNetworkSoundsAction(Model model, string alias, Element[] elements)
        {
            _model = model;
            _elements = elements;
            _alias = alias;
        }

        public void Execute()
        {
            PlayNetworkSoundsNotification.Instance.Notify(_model, _alias, _elements);
        }
    }
}
