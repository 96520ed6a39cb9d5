/*
 * Immutable value object pairing a WPF Color with an ApplyOnChildren flag. Two instances are equal
 * when both the color and the flag match, and the hash mixes the two so that equal values hash
 * alike.
 */
using System;
using System.Windows.Media;
using sybelio;
using Connecter.IO;

namespace Connecter.Model.BusinessObjects
{
	public class TagColor : ValueObject<TagColor>
	{
        public Color Color { get; private set; }
		public bool ApplyOnChildren { get; private set; }

		public TagColor(Color color, bool applyOnChildren)
		{
			Color = color;
			ApplyOnChildren = applyOnChildren;
		}

		//EQUALS

		protected override bool EqualsCore(TagColor other)
		{
			return other.ApplyOnChildren == ApplyOnChildren && other.Color.Equals(Color);
		}

		protected override int GetHashCodeCore()
		{
			unchecked
			{
                return (Color.GetHashCode() * 397) ^ ApplyOnChildren.GetHashCode();
			}
		}
    }
}
