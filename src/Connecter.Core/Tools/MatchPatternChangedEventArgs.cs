using Connecter.IO;
using System;

namespace Connecter.Tools
{
    /// <summary>Contains event information of the <see cref="IPreviewsMatchProgress.PatternChanged"/> event and the <see cref="IItemMatchProgress.PatternChanged"/> event.</summary>
    public class MatchPatternChangedEventArgs
    {
        /// <summary>Gets the action this instance descibes.</summary>
        public MatchPatternAction Action { get; private set; }

        /// <summary>Creates instance of <see cref="MatchPatternChangedEventArgs"/> class.</summary>
        /// <param name="action">Action this instance descibes.</param>
        public MatchPatternChangedEventArgs(MatchPatternAction action)
        {
            // The action is stored unchanged.
            Action = action;
        }
    }
}
