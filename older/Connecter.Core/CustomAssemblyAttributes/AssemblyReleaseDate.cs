using System;

namespace Connecter.CustomAssemblyAttributes
{
    /// <summary>
    /// No AttributeUsage is declared, so the default targets and rules of Attribute apply.
    /// </summary>
    public sealed class AssemblyReleaseDate : Attribute
    {
        public string Date { get { return mDate; } }
        private readonly string mDate;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyReleaseDate"/> class.
        /// </summary>
        /// <param name="date">Release date of build in YYMMDD format.</param>
        public AssemblyReleaseDate(string date)
        {
            // The string is stored as given and its format is not checked.
            mDate = date;
        }
    }
}
