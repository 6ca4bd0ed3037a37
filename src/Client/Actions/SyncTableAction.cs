/*
 * Collects every element whose state has pending changes and marks those changes accepted so the
 * next run skips them. It then passes the list to the table-sync notification, which is called
 * even when the list is empty.
 */
using System;
using System.Collections.Generic;
using Ralvitra.Client.Notifications;
using Ralvitra.Services.Model;

namespace Ralvitra.Client.Actions
{
    internal class SyncTableAction
    {
        private readonly Model _model;

        public SyncTableAction(Model model)
        {
            if (model == null) throw new ArgumentNullException("model");
            _model = model;
        }

        public void Execute()
        {
            if (!_model.AbleInteract()) return;

            var elements = new List<Element>();

            foreach (var element in _model.Elements)
            {
                var elementState = element.State;
                if (elementState == null || !elementState.HasChanges()) continue;

                elements.Add(element);
                elementState.AcceptChanges();
            }
            
            SyncTableNotification.Instance.Notify(_model, elements);
        }
    }
}
