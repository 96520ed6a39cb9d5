/*
 * Domain event carrying the file extensions whose preview images changed. The property remains
 * settable after construction.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model.Items
{
	public sealed class PreviewImagesChanged : IDomainEvent
	{
		public IEnumerable<FileExtension> FileExtensions { get; set; }
		public PreviewImagesChanged(IEnumerable<FileExtension> fileExtensions)
		{
			FileExtensions = fileExtensions;
		}
	}
}
