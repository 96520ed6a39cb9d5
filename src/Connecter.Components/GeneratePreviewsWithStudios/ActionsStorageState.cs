/*
 * A serializable container that pairs the owning workspace's ID with its saved action states,
 * starting from an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    class ActionsStorageState
    {
        public string WorkspaceID { get; set; }
        public List<ActionState> ActionStates { get; set; }

        public ActionsStorageState()
        {
            ActionStates = new List<ActionState>();
        }

        public void RemoveStateForAction(Guid actionGuid)
        {
            // Only the first entry with this Guid is removed; any duplicates stay, and a missing
            // Guid changes nothing.
            var action = ActionStates.FirstOrDefault(s => s.ActionGuid == actionGuid);
            if (action != null)
            {
                ActionStates.Remove(action);
            }
        }
    }
}
