using System.Collections.Generic;

namespace Connecter.Input
{
    /// <summary>
    /// Handle is invoked when any one of the listed combinations is pressed.
    /// </summary>
    public interface IKeyCombinationHandler
    {
        IEnumerable<KeyCombination> KeyCombinations { get; }

        void Handle();
    }
}
