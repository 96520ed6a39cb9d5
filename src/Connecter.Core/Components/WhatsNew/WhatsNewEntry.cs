/*
 * A headline with zero or more description lines. The one-argument constructor supplies an empty
 * array, so Descriptions is not null in that case.
 */
using System.Collections.Generic;

namespace Connecter.Components.WhatsNew
{
    public sealed class WhatsNewEntry
    {
        public WhatsNewEntry(string text) : this(text, new string[0]) { }

        public WhatsNewEntry(string text, params string[] descriptions)
        {
            Text = text;
            Descriptions = descriptions;
        }

        public string Text { get; private set; }

        public IReadOnlyList<string> Descriptions { get; private set; }
    }
}
