/*
 * IFeedbackAPI that writes the feedback as text to feedback.txt beside the executing assembly
 * instead of sending it, and reports success once the write returns.
 */
using System.IO;
using System.Reflection;
using System.Text;

namespace sybelio.Feedback.Services
{
    internal class ToFileFeedbackAPI : IFeedbackAPI
    {
        public Response Send(Feedback feedback)
        {
            FileService.WriteTextToFile(GetFilePath(), BuildMessag(feedback));

            return Response.Success();
        }

        private string GetFilePath()
        {
            // The executing assembly is the one holding this class, so the file lands in its
            // folder.
            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return Path.Combine(directory, "feedback.txt");
        }

        /// <summary>
        /// Only log file names are written, not their content, after the subject and message, each
        /// followed by a blank line.
        /// </summary>
        private string BuildMessag(Feedback feedback)
        {
            StringBuilder result = new StringBuilder();
            result.AppendLine(feedback.subject);
            result.AppendLine();
            result.AppendLine(feedback.message);
            result.AppendLine();
            foreach (FileData log in feedback.logs)
            {
                result.AppendLine(log.filename);
            }
            return result.ToString();
        }
    }
}
