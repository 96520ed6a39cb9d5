/*
 * Flags for a delete-items action. None is zero, so DoNotAskUser (1) combines bitwise.
 */
using System;

namespace Connecter.Model.Items.CopyMoveFiles.Actions
{
    [Flags]
    enum DeleteItemsActionOptions
    {
        None = 0,
        DoNotAskUser = 1
    }
}
