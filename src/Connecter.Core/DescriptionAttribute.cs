/*
 * Attribute that carries a free-text description, set once through the constructor and read-only
 * afterwards.
 */
using System;

namespace Connecter
{
	public class DescriptionAttribute : Attribute
	{
		public string Description { get; private set; }

		public DescriptionAttribute(string description)
		{
			Description = description;
		}
	}
}
