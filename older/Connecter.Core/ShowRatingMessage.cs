/*
 * Immutable message that carries a single flag: whether the never-show-again option is visible.
 */
namespace Connecter {
    public sealed class ShowRatingMessage {
        public bool IsNeverShowAgainVisible { get; private set; }

        public ShowRatingMessage(bool isNeverShowAgainVisible) {
            IsNeverShowAgainVisible = isNeverShowAgainVisible;
        }
    }
}
