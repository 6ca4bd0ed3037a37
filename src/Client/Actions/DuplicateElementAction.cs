/*
 * Duplicates an element through its model, only when the model allows interaction and is in Setup
 * mode; in other modes it does nothing.
 */
using System;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
	internal class DuplicateElementAction
	{
		private readonly Element _element;

		private readonly Model _model;

		public DuplicateElementAction(Element element)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			_element = element;
			_model = element.Model;
		}

		public void Execute()
		{
			if (!_model.AbleInteract())
				return;

			if (_model.Mode == ModelMode.Setup)
			{
				_model.DuplicateElementInternal(_element);
			}
		}
	}
}
