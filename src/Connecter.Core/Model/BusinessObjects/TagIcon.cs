/*
 * Immutable value object naming an icon by its IconID string plus an ApplyOnChildren flag;
 * equality and hashing use both.
 */
using System;
using sybelio;
using Connecter;
using Connecter.IO;

namespace Connecter.Model.BusinessObjects
{
	public class TagIcon : ValueObject<TagIcon>
	{
        //STATIC

        /// <summary>
        /// Creates a default tag icon that applies only to itself (not on children).
        /// </summary>
        public static TagIcon OnTagOnly(string iconID)
        {
            return new TagIcon(iconID, applyOnChildren: false);
        }

        //PROPERTIES

        public string IconID { get; private set; }
		public bool ApplyOnChildren { get; private set; }

		public bool HasAssignedIcon
		{
			// HasAssignedIcon and IsEmpty are exact opposites, both decided by whether
			// IsNullOrEmpty holds for IconID.
			get { return !IconID.IsNullOrEmpty(); }
		}

		public bool IsEmpty
		{
			get { return IconID.IsNullOrEmpty(); }
		}

		//CONSTRUCTOR

		public TagIcon(string iconID, bool applyOnChildren)
		{
			IconID = iconID;
			ApplyOnChildren = applyOnChildren;
		}

        //EQUALS

        protected override bool EqualsCore(TagIcon other)
        {
            // string.Equals is ordinal and case-sensitive, and it treats two null IDs as equal.
            return other.ApplyOnChildren == ApplyOnChildren && string.Equals(other.IconID, IconID);

        }

        protected override int GetHashCodeCore()
        {
            unchecked
            {
                return ((IconID != null ? IconID.GetHashCode() : 0)*397) ^ ApplyOnChildren.GetHashCode();
            }
        }

		//UTILITY

		public override string ToString()
		{
			// Returns IconID unchanged, so the result can be null.
			return IconID;
		}
	}
}
