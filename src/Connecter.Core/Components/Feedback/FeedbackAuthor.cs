/*
 * Holds the identity and display name of whoever wrote a comment or reply; its text form is just
 * the name, and it converts to a VersionPublisher carrying the same guid and name.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System;

namespace Connecter.Components.Feedback
{
    public class FeedbackAuthor
    {
        public Guid Guid { get; private set; }
        public string Name { get; private set; }

        private FeedbackAuthor()
        {
        }

        public FeedbackAuthor(Guid guid, string name)
        {
            Guid = guid;
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }

        public VersionPublisher ToVersionPublisher()
        {
            return new VersionPublisher(Guid, Name);
        }
    }
}
