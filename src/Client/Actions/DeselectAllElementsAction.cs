/*
 * Keeps a model reference and two handlers that log the result of a deselect request: a debug line
 * on completion, and an error with the web client's Error on failure.
 */
using System;
using Ralvitra.Client.Extensions;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
	internal class DeselectAllElementsAction
	{
		private readonly Model _model;

		public DeselectAllElementsAction(Model model)
		{
			_model = model;
		}

		public void Execute()
		{
		}

		private void DeselectElement_OnComplete(object sender, EventArgs e)
		{
			Config.Instance.Log.DebugFormat("DeselectAllElementsAction. Elements successfully deselected.");
		}

		private void DeselectElement_OnError(object sender, EventArgs e)
		{
			IWebClient client = (IWebClient)sender;
			Config.Instance.Log.Error("DeselectAllElementsAction. Failed to deselect elements.", client.Error);
		}
	}
}
