/*
 * Describes how items are copied or moved: the action, whether catalogued data goes with them, and
 * whether the user is asked about that. Two shared presets, one for each action, leave catalogued
 * data behind and ask the user.
 */
using System;

namespace Connecter.Model
{
    public class CopyMoveOptions
    {
        public CopyMoveOptions(CopyMoveAction action, bool copyCataloguedData, bool askUserToCopyCataloguedData)
        {
            this.Action = action;
            this.CopyCataloguedData = copyCataloguedData;
            this.AskUserToCopyCataloguedData = askUserToCopyCataloguedData;
        }

        public CopyMoveAction Action { get; private set; }

        public bool CopyCataloguedData { get; private set; }

        public bool AskUserToCopyCataloguedData { get; private set; }

        public static readonly CopyMoveOptions MoveWithDefaultOptions = new CopyMoveOptions(CopyMoveAction.Move, false, true);
        public static readonly CopyMoveOptions CopyWithDefaultOptions = new CopyMoveOptions(CopyMoveAction.Copy, false, true);
    }
}
