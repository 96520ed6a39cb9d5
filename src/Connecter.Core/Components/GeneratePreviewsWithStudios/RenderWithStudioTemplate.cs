/*
 * A named studio template contract and a constant holding its Name property's name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
	public static class RenderWithStudioTemplateProperties
	{
		/// <summary>
		/// nameof yields the string "Name", the value PropertyChangedEventArgs.PropertyName carries
		/// for this property.
		/// </summary>
		public const string Name = nameof(IRenderWithStudioTemplate.Name);
	}

	public interface IRenderWithStudioTemplate : INotifyPropertyChanged, IContainName, IContainCreatedAt
	{
		Guid Guid { get; }
		IReadOnlyList<Guid> StudioGuids { get; }
	}
}
