/*
 * Mobile helper state for table loading: gathers the Properties strings of card elements from a
 * table response, then hands them out one at a time in random order, removing each one as it is
 * taken.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Ralvitra.Services.Model;
using Ralvitra.Services.Model.GameElements;

namespace Ralvitra.Client.Actions
{
    internal partial class BaseTableAction
    {
        private readonly List<string> _cardStates = new List<string>();

        /// <summary>
        /// The list is cleared first, so only cards from the latest response remain. Elements with
        /// no matching manifest, or whose manifest name contains "Reference", are skipped.
        /// </summary>
        private void Mobile_ProcessCardStates(ApiResponse response)
        {
            _cardStates.Clear();
            foreach (var element in response.Elements)
            {
                var manifest = response.Manifest
                    .FirstOrDefault(m => m.ElementId == element.ElementId);
                if (manifest == null)
                    continue;

                if (manifest.ElementType == GameElementType.Cards && !manifest.ElementName.Contains("Reference"))
                    _cardStates.Add(element.Properties);
            }
        }

        /// <summary>
        /// Draws without replacement. Once the pool is used up, it returns an empty string.
        /// </summary>
        private string Mobile_GetRandomCardState()
        {
            if (_cardStates.Count > 0)
            {
                var index = new System.Random().Next(0, _cardStates.Count);
                var res = _cardStates[index];
                _cardStates.RemoveAt(index);
                return res;
            }
            return "";
        }
    }
}
