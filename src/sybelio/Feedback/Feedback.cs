/*
 * Payload handed to IFeedbackAPI.Send; the lowercase property names become the JSON keys when
 * ConnecterAppFeedbackAPI serializes it.
 */
using System.Collections.Generic;

namespace sybelio.Feedback
{
    internal class Feedback
    {
        public string subject { get; set; }
        
        public string message { get; set; }
        
        public List<FileData> logs { get; set; }

        public Feedback()
        {
            // Starting with an empty list lets callers add logs directly and makes an instance
            // built without logs serialize an empty array.
            logs = new List<FileData>();
        }
    }

    internal class FileData
    {
        public string filename { get; set; }
        
        public string content { get; set; }
    }
}
