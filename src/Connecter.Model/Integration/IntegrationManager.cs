/*
 * Receives messages from an external application as XML files dropped into the integration buffer
 * directory, parses them and hands their typed bodies to matching message handlers. Files arrive
 * in one of two ways. ProcessPendingMessages processes the files already present, in creation-time
 * order, on the caller's thread. A FileSystemWatcher set up by StartListening queues each newly
 * created file on a task factory limited to one task at a time. Each file is read into memory with
 * retries, loaded as XML, checked and parsed into metadata plus a body node, then deserialized per
 * handler with a cached XmlSerializer; once opened, the file is deleted.
 */
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Connecter.Integration;
using Connecter.Extensibility;
using sybelio.Diagnostics;
using System.IO;
using sybelio.IO;
using System;
using System.Xml.Serialization;
using System.Threading;

namespace Connecter.Model.Integration
{
	[Export(typeof(IIntegrationManager))]
    [Export(typeof(IBackgroundProcess))]
	[PartCreationPolicy(CreationPolicy.Shared)]
    class IntegrationManager : BackgroundProcessBase, IIntegrationManager
    {
        private readonly IMessageHandler[] mMessageHandlers;
		private readonly ISettingsManager mSettingsManager;
		private readonly IFileSystem mFileSystem;
		private FileSystemWatcher mWatcher;
        private bool mIsListening;
        private readonly LimitedConcurrencyLevelTaskFactory mTaskFactory;
        /// <summary>
        /// This cache is static, so every instance and thread shares it, keyed by handler content
        /// type and guarded by a lock in DispatchToHandlers. Serializers built with
        /// XmlAttributeOverrides are not reused by the framework, so caching avoids building a new
        /// one per message.
        /// </summary>
        private static readonly Dictionary<Type, XmlSerializer> sBodySerializers = new Dictionary<Type, XmlSerializer>();

        [ImportingConstructor]
        public IntegrationManager([ImportMany]IEnumerable<IMessageHandler> messageHandlers, ISettingsManager settingsManager, IFileSystem fileSystem)
            : base("Integration Manager", "Provides integration with external application", BackgroundProcessStartupType.Automatic)
        {
            mMessageHandlers = messageHandlers.ToArray();
            mSettingsManager = settingsManager;
            mFileSystem = fileSystem;
            // Watcher callbacks queue their work here, which limits message processing from the
            // watcher to one file at a time.
            mTaskFactory = new LimitedConcurrencyLevelTaskFactory(maxDegreeOfParallelism: 1);
        }

        public void ProcessPendingMessages()
        {
            UpdateMessageWithDelay("Processing pending messages...");
            var integrationDir = mSettingsManager.IntegrationBufferDirectory.FullPath;
            if (!mFileSystem.DirectoryExists(integrationDir))
            {
                Log.Warn("integration buffer directory does not exist");
                return;
            }
            // Only top-level .xml files are taken, oldest creation time first, so earlier messages
            // are dispatched before later ones.
            var xmlFiles = mFileSystem.EnumerateFileInfos(integrationDir, "*.xml", SearchOption.TopDirectoryOnly).OrderBy(f => f.CreationTime).ToArray();
            for (int i = 0; i < xmlFiles.Length; i++)
            {
                ProcessXmlMessage(xmlFiles[i].FullName);
            }
            UpdateMessageWithDelay("Pending messages processed");
        }

        public void StartListening()
        {
            UpdateMessageWithDelay("Starting...");
            var integrationDir = mSettingsManager.IntegrationBufferDirectory.FullPath;
            // A directory that cannot be created leaves the process Errored with no watcher.
            if (!mFileSystem.CreateDirectoryIfNotExists(integrationDir))
            {
                Log.Error("could not create integration buffer directory");
                Status = BackgroundProcessStatus.Errored;
                UpdateMessageWithDelay("Error while staring");
                return;
            }
            // Only Created is handled for *.xml, so a file that appears through a rename or is
            // overwritten raises no processing here.
            mWatcher = new FileSystemWatcher(integrationDir, "*.xml");
            mWatcher.Created += OnXmlFileCreatedEventHandler;
            mWatcher.EnableRaisingEvents = true;
            mIsListening = true;
            UpdateMessageWithDelay("Waiting for messages...");
            Status = BackgroundProcessStatus.Running;
        }

        public void StopListening()
        {
            UpdateMessageWithDelay(string.Empty);
            Status = BackgroundProcessStatus.Stopped;
            mWatcher.Dispose();
            mWatcher = null;
            mIsListening = false;
        }

        /// <summary>
        /// Reads, validates, parses and dispatches one message file. A file that cannot be opened
        /// is left in place and an error is recorded. Once it is opened, the inner finally deletes
        /// it whatever happens next, so malformed XML, a non-message document, a failed parse and a
        /// throwing dispatch all remove the file and it is not read again. The outer finally resets
        /// the status message even after the early returns.
        /// </summary>
        private void ProcessXmlMessage(string fullPath)
        {
            UpdateMessageWithDelay("Processing message...");
            try
            {
                MemoryStream stream = null;
                if (!TryOpenFileForReading(fullPath, out stream))
                {
                    AddError("Error while reading message file");
                    return;
                }
                using (stream)
                {
                    try
                    {
                        XmlDocument doc = null;
                        if (!TryLoadXmlDocument(stream, out doc))
                        {
                            AddError("Error while reading message");
                            return;
                        }
                        if (!IsXmlMessage(doc))
                        {
                            //nothing to do here - the xml is not a message
                            return;
                        }
                        MessageMetadata message = null;
                        XmlNode contentBodyNode = null;
                        XmlNode responseToBodyNode = null;
                        if (!TryParseMessageXml(doc, out message, out contentBodyNode, out responseToBodyNode)) return;
                        UpdateMessageWithDelay("Dispatching message to handlers...");
                        DispatchToHandlers(message, contentBodyNode, responseToBodyNode);
                        UpdateMessageWithDelay("Message dispatched to handlers");
                    }
                    finally
                    {
                        if (!mFileSystem.DeleteFile(fullPath, false))
                        {
                            AddError(string.Format("Could not delete received xml message {0}", fullPath));
                            Log.Warn("could not delete received xml message");
                        }
                    }
                }
            }
            finally
            {
                UpdateMessageWithDelay("Message processed");
                UpdateMessageWithDelay("Waiting for messages...");
            }
        }

        /// <summary>
        /// Copies the whole file into a MemoryStream so the file handle is released before parsing
        /// and deletion. An IOException, such as the writer still holding the file, is retried
        /// after 500 ms. The counter is raised before each attempt, so the eleventh failure gives
        /// up after ten waits, about five seconds in total. Any other exception fails at once with
        /// no retry.
        /// </summary>
        private bool TryOpenFileForReading(string fullPath, out MemoryStream stream)
        {
            int tries = 0;
            MemoryStream memStream = null;
            while (true)
            {
                tries++;
                try
                {
                    using (var readstream = mFileSystem.OpenFileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // Reading one byte before rewinding makes a read failure appear here,
                        // inside the retry loop.
                        readstream.ReadByte();
                        readstream.Seek(0, SeekOrigin.Begin);

                        byte[] bytes = new byte[readstream.Length];
                        readstream.Read(bytes, 0, (int)readstream.Length);
                        memStream = new MemoryStream(bytes);
                        break;
                    }
                }
                catch (Exception ex)
                {
                    if (ex is IOException)
                    {
                        if (tries > 10)
                        {
                            Log.Error(ex, "could not get read access to the file within a reasonable time");
                            stream = null;
                            return false;
                        }
                        else
                        {
                            Thread.Sleep(500);
                        }
                    }
                    else
                    {
                        Log.Error(ex, "error occured while reading the message file");
                        stream = null;
                        return false;
                    }
                }
            }
            stream = memStream;
            return true;
        }

        private bool TryLoadXmlDocument(MemoryStream stream, out XmlDocument doc)
        {
            doc = new XmlDocument();
            // With a null resolver, the document does not fetch external resources such as a DTD
            // named in the message.
            doc.XmlResolver = null;
            try
            {
                doc.Load(stream);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "exception while trying to read the new xml!");
                return false;
            }
            return true;
        }

        private bool IsXmlMessage(XmlDocument doc)
        {
            // The root name is compared case-sensitively. Any other root is only a warning, but
            // the caller still deletes the file.
            if (!doc.DocumentElement.Name.Equals("DCMessage"))
            {
                Log.Warn("the new xml is not a dc message!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates the message envelope and fills the out values. Required are a ver attribute
        /// equal to 1, non-blank Type and Id nodes, a numeric Content/Version and a Content/Body
        /// node. Name is optional and becomes an empty string when absent. On a false return,
        /// message may already be set if the failure came after the content version.
        /// </summary>
        private bool TryParseMessageXml(XmlDocument doc, out MessageMetadata message, out XmlNode contentBodyNode, out XmlNode responseToBodyNode)
        {
            message = null;
            contentBodyNode = null;
            responseToBodyNode = null;

            var rootNode = doc.DocumentElement;

            #region parse and validate the version
            ushort version = 0;
            var versionAtt = rootNode.Attributes["ver"];
            if (versionAtt == null ||
                string.IsNullOrWhiteSpace(versionAtt.InnerText) ||
                !ushort.TryParse(versionAtt.InnerText, out version))
            {
                Log.Error("malformatted dc message xml - version attribute is missing or with incorrect value!");
                return false;
            }

            // Only version 1 passes. For example, ver="0" is rejected as invalid and ver="2" as
            // too new, while 70000 has already failed the ushort TryParse above.
            if (version > 1 || version == 0)
            {
                Log.Error(string.Format("the version ({0}) of the dc message xml is newer than the supported ones or is not valid!", version));
                return false;
            }
            #endregion

            #region parse the Type node
            XmlNode typeNode = rootNode.SelectSingleNode("Type");
            if (typeNode == null ||
                string.IsNullOrWhiteSpace(typeNode.InnerText))
            {
                Log.Error("malformatted dc message xml - type node is missing or with incorrect value!");
                return false;
            }
            #endregion

            #region parse the Id node
            XmlNode idNode = rootNode.SelectSingleNode("Id");
            if (idNode == null ||
                string.IsNullOrWhiteSpace(idNode.InnerText))
            {
                Log.Error("malformatted dc message xml - id node is missing or with incorrect value!");
                return false;
            }
            #endregion

            #region parse the Name node - this is not required
            XmlNode nameNode = rootNode.SelectSingleNode("Name");

            #endregion

            #region parse the Content data
            ushort contentBodyVersion = 0;
            var contentVersionNode = rootNode.SelectSingleNode("Content/Version");
            if (contentVersionNode == null ||
                string.IsNullOrEmpty(contentVersionNode.InnerText) ||
                !ushort.TryParse(contentVersionNode.InnerText, out contentBodyVersion))
            {
                Log.Error("malformatted dc message xml - content body version is missing or with incorrect value!");
                return false;
            }
            message = new MessageMetadata(idNode.InnerText, typeNode.InnerText, nameNode != null ? nameNode.InnerText : string.Empty, contentBodyVersion, null);

            // The body node itself, not its text, is kept so each handler's type can be
            // deserialized from it later.
            contentBodyNode = rootNode.SelectSingleNode("Content/Body");
            if (contentBodyNode == null)
            {
                Log.Error("malformatted dc message xml - content body node is missing");
                return false;
            }
            #endregion

            #region parse the ResponseTo data if any
            // An empty ResponseTo element is accepted, but one with children must carry a numeric
            // Version.
            var responseToNode = rootNode.SelectSingleNode("ResponseTo");
            if (responseToNode != null)
            {
                if (!responseToNode.HasChildNodes)
                {
                    //we have an empty response to node
                }
                else
                {
                    ushort responseToBodyVersion = 0;
                    var responseToVersionNode = rootNode.SelectSingleNode("ResponseTo/Version");
                    if (responseToVersionNode == null ||
                        string.IsNullOrWhiteSpace(responseToVersionNode.InnerText) ||
                        !ushort.TryParse(responseToVersionNode.InnerText, out responseToBodyVersion))
                    {
                        Log.Error("malformatted dc message xml - response to body version is missing or with incorrect value!");
                        return false;
                    }
                }
            }
            #endregion

            return true;
        }

        /// <summary>
        /// Asks every handler whether it can handle the message and gives each willing one its own
        /// copy of the body, deserialized into the type it expects. A handler returning a null
        /// content type is skipped. A body that fails to deserialize for one handler logs an error
        /// and moves on to the next handler. HandleAsync is started without awaiting, so dispatch
        /// does not wait for handlers to finish.
        /// </summary>
        private void DispatchToHandlers(MessageMetadata message, XmlNode contentBodyNode, XmlNode responseToBodyNode)
        {
            var appropriateHanlders = mMessageHandlers.Where(h => h.CanHandle(message)).ToArray();
            if (appropriateHanlders.Length == 0)
            {
                var error = string.Format("No appropriate message handlers were found for message of type - {0}", message.Type);
                AddError(error);
                Log.Warn(error);
                return;
            }
            for (int i = 0; i < appropriateHanlders.Length; i++)
            {
                var contentType = appropriateHanlders[i].ExpectedContentBodyType(message);
                if (contentType == null) continue;
                object content;

                using (var reader = new XmlNodeReader(contentBodyNode))
                {
                    XmlSerializer serializer;
                    lock (sBodySerializers)
                    {
                        if (!sBodySerializers.TryGetValue(contentType, out serializer))
                        {
                            // Renaming the root to Body lets the Content/Body element deserialize
                            // straight into the handler's type, whatever that type's own root name
                            // is.
                            var bodyAtt = new XmlAttributes() { XmlRoot = new XmlRootAttribute("Body") };
                            var bodyOverrides = new XmlAttributeOverrides();
                            bodyOverrides.Add(contentType, bodyAtt);

                            serializer = new XmlSerializer(contentType, bodyOverrides);
                            sBodySerializers.Add(contentType, serializer);
                        }
                    }
                    try
                    {
                        content = serializer.Deserialize(reader);
                    }
                    catch (InvalidOperationException ex)
                    {
                        var error = "exception while deserializing message content's body";
                        Log.Error(ex, error);
                        AddError(error);
                        continue;
                    }
                }
                appropriateHanlders[i].HandleAsync(new Message(message, content));
            }
        }

        private void OnXmlFileCreatedEventHandler(object sender, FileSystemEventArgs e)
        {
            Log.Debug("new xml is available in he integration buffer");

            // Processing is queued rather than done in the watcher callback, so the read retries,
            // which can wait about five seconds, do not block the callback.
            mTaskFactory.StartNew((state) =>
            {
                ProcessXmlMessage((string)state);
            }, e.FullPath);
        }
    }
}
