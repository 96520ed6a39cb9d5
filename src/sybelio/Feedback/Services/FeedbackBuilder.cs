/*
 * Turns a message, a subject and a sequence of log file paths into a Feedback. Each path becomes
 * one FileData holding the file's name and its content from FeedbackFileContentProvider. The path
 * sequence is read only when Build runs, so a lazy sequence reflects its state at that moment.
 */
using System.Collections.Generic;
using System.IO;

namespace sybelio.Feedback.Services
{
    internal class FeedbackBuilder
    {
        private readonly string mMessage;
        private readonly string mMailSubject;
        private readonly IEnumerable<string> mLogFilePaths;

        public FeedbackBuilder(string message, string mailSubject, IEnumerable<string> logFilePaths)
        {
            mMessage = message;
            mMailSubject = mailSubject;
            mLogFilePaths = logFilePaths;
        }

        public Feedback Build()
        {
            return new Feedback()
            {
                message = mMessage,
                subject = mMailSubject,
                logs = GetFilesDataToSend()
            };
        }

        private List<FileData> GetFilesDataToSend()
        {
            List<FileData> result = new List<FileData>();
            FileData fileData;
            // Entries follow the sequence order; a duplicate path yields a duplicate entry, and a
            // null sequence throws here.
            foreach (string logFile in mLogFilePaths)
            {
                fileData = CreateFileData(logFile);
                result.Add(fileData);
            }
            return result;
        }

        private FileData CreateFileData(string filePath)
        {
            return new FileData()
            {
                content = FeedbackFileContentProvider.GetFileContent(filePath),
                filename = Path.GetFileName(filePath)
            };
        }
    }
}
