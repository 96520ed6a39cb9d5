/*
 * Records which application saw something and when, with the time in UTC; NowUtc stamps the
 * current moment, while the parameterless constructor leaves both properties at their defaults.
 */
using System;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class Occurrence
    {
        public static Occurrence NowUtc(string applicationGuid)
        {
            return new Occurrence(applicationGuid, DateTime.UtcNow);
        }

        public Occurrence()
        {
        }

        public Occurrence(string applicationGuid, DateTime occurredAt)
        {
            AppID = applicationGuid;
            OccurredAt = occurredAt;
        }

        public string AppID { get; set; }
        public DateTime OccurredAt { get; set; }
    }
}
