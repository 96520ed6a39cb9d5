/*
 * Attribute that carries a date string, kept exactly as passed to the constructor and returned
 * unparsed by Date.
 */
using System;


namespace Connecter.CustomAssemblyAttributes
{
    public sealed class AssemblyReleaseDate : Attribute
    {
        private readonly string mDate;
        public string Date
        {
            get { return mDate; }
        }

        public AssemblyReleaseDate(string date)
        {
            mDate = date;
        }
    }
}
