/*
 * Represents a tag's position as names joined by " > ", kept both as the FullPath string and as
 * the split name array. Each constructor derives one form from the other. Root, Parent, the
 * indexer, RemoveRoot and InsertRootTag return new or existing instances and never change this
 * one. Equality and hashing use only FullPath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using sybelio;
using Connecter.IO;

namespace Connecter.Model.BusinessObjects
{
	public class TagPath : ValueObject<TagPath>, IEnumerable<string>
	{
        //CONSTANTS

        private const string msSeparator = " > ";
		
		public static readonly TagPath Empty = new TagPath();

        //FIELDS

        private static readonly string[] msArrSeparator = new string[] { msSeparator };

        private readonly string[] mTagNames;

        //PROPERTIES

        public string Name
		{
			// For "A > B > C" this is "C"; for Empty it is null.
			get { return mTagNames.LastOrDefault(); } //last name or fullpath if not path
		}

		public string FullPath { get; private set; }

		public string Separator
		{
			get { return msSeparator; }
		}

        public IReadOnlyList<string> TagNames
		{
            get { return mTagNames; }
		}

		public int Count
		{
			get { return TagNames.Count; }
		}

		public bool IsRoot
		{
			// True only for exactly one name, so Empty is not a root.
			get { return mTagNames.Length == 1; }
		}

		public TagPath Root
		{
			get
			{
				//the tagPath is already the root
				if (IsRoot
					|| mTagNames.Length == 0) //path is empt, return this
					return this;

				//return the first name as root
				return new TagPath(mTagNames[0]);
			}
		}

		public TagPath Parent
		{
			get
			{
				// For "A > B > C" this returns this[1], which is "A > B"; a single name or Empty
				// gives null.
				if (mTagNames.Length > 1)
					return this[Count - 2];

				return null;
			}
		}

        public TagPath this[int index]
        {
            get
            {
                // Returns the prefix ending at index, inclusive, so index 0 of "A > B" is "A". An
                // index at or past Count throws IndexOutOfRangeException when the loop reads
                // mTagNames.
                var newTagNames = new string[index + 1];
                for (int i = 0; i <= index; i++)
                {
                    newTagNames[i] = mTagNames[i];
                }

                return new TagPath(newTagNames);
            }
        }

        //CONSTRUCTORS

	    private TagPath()
		{
			FullPath = string.Empty;
            mTagNames = new string[0];
		}

		public TagPath(string fullPath)
		{
			FullPath = fullPath;
			// Empty entries are dropped, but FullPath keeps the text as given. So new TagPath(" >
			// A") has the single name "A" yet FullPath " > A", and it is not equal to the path
			// built from the array { "A" }.
			mTagNames = fullPath.Split(msArrSeparator, StringSplitOptions.RemoveEmptyEntries);
		}

		public TagPath(string[] tagNames)
		{
			// The caller's array is kept without copying, while FullPath is computed once here.
			// Changing that array afterwards makes TagNames and FullPath disagree.
			this.mTagNames = tagNames;
			FullPath = string.Join(msSeparator, tagNames);
		}

		public TagPath(IEnumerable<string> tagNames) : this(tagNames.ToArray()) { }

        //UTILITY

        public TagPath RemoveRoot()
        {
            // "A > B > C" becomes "B > C"; a single name or Empty becomes Empty.
            if (mTagNames.Length < 2)
                return Empty;

            var newTagNames = new string[mTagNames.Length - 1];
            for (int i = 1; i < mTagNames.Length; i++)
            {
                newTagNames[i - 1] = mTagNames[i];
            }

            return new TagPath(newTagNames);
        }

        public TagPath InsertRootTag(string rootTagName)
        {
            // On Empty, InsertRootTag("X") yields the one-name path "X".
            var newTagNames = new List<string>(TagNames);
            newTagNames.Insert(0, rootTagName);
            return new TagPath(newTagNames);
        }

        public bool EqualsCaseInsensitive(TagPath other)
        {
            if (other == null)
                return false;

            return StringMatcher.ExactMatchNoCase(this.FullPath, other.FullPath);
        }

        //EQUALS

        protected override bool EqualsCore(TagPath other)
        {
            return string.Equals(FullPath, other.FullPath);
        }

        protected override int GetHashCodeCore()
        {
            return FullPath.GetHashCode();
        }

        //ENUMERABLE

        public IEnumerator<string> GetEnumerator()
		{
			return TagNames.GetEnumerator();
		}


		IEnumerator IEnumerable.GetEnumerator()
		{
			return TagNames.GetEnumerator();
		}

		//UTILITY

		public override string ToString()
		{
			return FullPath;
		}
	}
}
