/*
 * Two message types carrying a RevitFamilyData to announce that a family was selected or
 * deselected. Each sets Family once in its constructor and exposes it with a private setter, so
 * outside code can only read it.
 */
using Connecter.Model;

namespace Connecter.ViewModels.PreviewsPanel
{
    #region RevitFamilyDeselectedMessage
    internal class RevitFamilyDeselectedMessage : IMessage
    {
        public RevitFamilyData Family { get; private set; }

        public RevitFamilyDeselectedMessage(RevitFamilyData family)
        {
            this.Family = family;
        }
    }
    #endregion

    #region RevitFamilySelectedMessage
    internal class RevitFamilySelectedMessage : IMessage
    {
        public RevitFamilyData Family { get; private set; }

        public RevitFamilySelectedMessage(RevitFamilyData family)
        {
            this.Family = family;
        }
    }
    #endregion
}
