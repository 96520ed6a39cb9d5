/*
 * Describes one viewer version and the extensions it affected.
 */
using System.Collections.Generic;
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer
{
	public class VisualizerChange
	{
		public int Version { get; private set; }
		public IEnumerable<FileExtension> AffectedExtensions { get; private set; }

		public VisualizerChange(int version, IEnumerable<FileExtension> affectedExtensions)
		{
			Version = version;
			AffectedExtensions = affectedExtensions;
		}

		/// <summary>
		/// Wraps the single extension in a one-element array, so both constructors store a
		/// sequence.
		/// </summary>
		public VisualizerChange(int version, FileExtension affectedExtension) : this(version, new[] { affectedExtension })
		{
		}
	}
}
