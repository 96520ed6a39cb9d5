using System;

namespace Connecter.Teamwork.Items
{
    /// <summary>Contains the information abot preview position change.</summary>
    public sealed class PreviewPositionChange
    {
        /// <summary>Preview ID.</summary>
        public Int64 PreviewID { get; set; }

        /// <summary>Preview guid.</summary>
        public string PreviewGuid { get; set; }

        /// <summary>Old position.</summary>
        public int OldPosition { get; set; }

        /// <summary>New position.</summary>
        public int NewPosition { get; set; }

        /// <summary>Initializes instance of <see cref="PreviewPositionChange"/> class with default values (used when deserializing).</summary>
        public PreviewPositionChange() { }

        /// <summary>Initializes instance of <see cref="PreviewPositionChange"/> class.</summary>
        /// <param name="id">Preview ID.</param>
        /// <param name="guid">Preview guid.</param>
        /// <param name="oldPosition">Old position.</param>
        /// <param name="newPosition">New position.</param>
        public PreviewPositionChange(Int64 id, Guid guid, int oldPosition, int newPosition)
        {
            // The preview is identified by both its ID and its guid, which is stored as a "D"
            // format string.
            PreviewID = id;
            OldPosition = oldPosition;
            NewPosition = newPosition;
            PreviewGuid = guid.ToString();
        }
    }
}
