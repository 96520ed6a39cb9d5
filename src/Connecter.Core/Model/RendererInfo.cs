using System;

namespace Connecter.Model
{
    /// <summary>
    /// Represents a render in Connecter
    /// </summary>
    public class RendererInfo : sybelio.ValueObject<RendererInfo>, IContainName
    {
        /// <summary>
        /// Gets the name of the renderer
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the initals
        /// </summary>
        public string Initials
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RendererInfo"/> class.
        /// </summary>
        /// <param name="name">The name of the renderer</param>
        /// <param name="initials">The initials of the renderer</param>
        public RendererInfo(string name, string initials)
        {
            Name = name;
            Initials = initials;
        }

        /// <summary>
        /// different rendererinfos are the same if their name is the same
        /// </summary>
        protected override bool EqualsCore(RendererInfo other)
        {
            // Initials are ignored, so two renderers with the same name and different initials
            // count as equal; the comparison is ordinal and case-sensitive.
            return string.Equals(Name, other.Name);
        }

        /// <summary>
        /// Calculates the hash code
        /// </summary>
        protected override int GetHashCodeCore()
        {
            // Throws NullReferenceException when Name is null, since the constructor accepts null.
            return Name.GetHashCode();
        }

        /// <summary>
        /// Returns the name of the renderermn
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
