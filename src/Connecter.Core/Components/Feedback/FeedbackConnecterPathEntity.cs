/*
 * Stores one connecter path of a comment or reply as a message type plus the message serialized to
 * JSON. Each read deserializes a fresh object, and path updates go through a deserialize, change,
 * reserialize cycle so the stored string reflects the change.
 */
using Connecter.Components.InterUserMessaging;
using Connecter.IO;
using System;

namespace Connecter.Components.Feedback
{
    public class FeedbackConnecterPathEntity
    {
        public long ID { get; protected set; }
        public ConnecterPathMessageType Type { get; set; }
        public string ConnecterPath { get; set; }

        public static string SerializeConnecterPath(IConnecterPathMessage connecterPathMessage)
        {
            return JSONSerializer.Instance.SerializeToString(connecterPathMessage);
        }

        public FeedbackConnecterPath GetConnecterPath()
        {
            // The ID travels with the message, which lets a later update tell a stored path from a
            // new one.
            return new FeedbackConnecterPath(ID, GetConnecterPathMessage());
        }

        public IConnecterPathMessage GetConnecterPathMessage()
        {
            return JSONSerializer.Instance.DeserializeFromString<IConnecterPathMessage>(ConnecterPath);
        }

        public void UpdateFilePath(FilePath oldFilePath, FilePath newFilePath)
        {
            UpdateConnecterPath(connecterPath => connecterPath.UpdateFilePath(oldFilePath, newFilePath));
        }

        public void UpdateDirectoryPath(DirectoryPath oldDirectoryPath, DirectoryPath newDirectoryPath)
        {
            UpdateConnecterPath(connecterPath => connecterPath.UpdateDirectoryPath(oldDirectoryPath, newDirectoryPath));
        }

        private void UpdateConnecterPath(Action<IConnecterPathMessage> action)
        {
            var connecterPath = GetConnecterPathMessage();
            action(connecterPath);
            // Writing the string back is what makes the change stick; the deserialized object is a
            // separate instance that is otherwise dropped.
            ConnecterPath = SerializeConnecterPath(connecterPath);
        }
    }
}
