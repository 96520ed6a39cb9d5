/*
 * Holds where a step has got to: a last processed ID, an optional events snapshot and the step's
 * type. The one-argument constructor starts a step fresh, with ID zero and no snapshot.
 */
using System;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class StepState
    {
        public long LastID { get; set; }
        public object[] EventsSnapshot { get; set; }
        public Type CurrentStepType { get; set; }

        public StepState()
        {
        }

        public StepState(Type nextStepType)
        {
            LastID = 0;
            this.EventsSnapshot = null;
            this.CurrentStepType = nextStepType;
        }
    }
}
