using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.IO;
using Connecter.Model;
using Connecter.Threading;
using sybelio;

namespace Connecter.Components.ModelsVisualizer
{
	/// <summary>
	/// Shared, so one instance owns the lock and the message bus registration for the whole
	/// container.
	/// </summary>
	[PartCreationPolicy( CreationPolicy.Shared ), Export( typeof ( IImageReader ) )]
	///////////////////////////////////////////////////////////////////////////////////////////////////
	/// <summary>	An image reader for model visualizer. </summary>
	///////////////////////////////////////////////////////////////////////////////////////////////////
	internal class ModelVisualizerImageReader : IImageReader
		{
		private const int FullSizeWidth = 800;
		private const int FullSizeHeight = 800;
		private readonly ImmutableHashSet< FileExtension > mExtensions;
		private readonly AsyncLock mLock = new AsyncLock();

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Initializes a new instance of the ModelVisualizerImageReader class. </summary>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			ModelVisualizerImageReader()
			{
			// Initialize the supported image extensions to an empty list.
			this.SupportedImageExtensions = Enumerable.Empty< FileExtension >();

			// Merges the Assimp extensions and SBSAR into one set. Duplicates collapse, and
			// CanRead relies on FileExtension equality.
			this.mExtensions = new[]
			{
				// All the assimp supported extensions.
				AssimpSupportedExtensions.Extensions.Select( e => FileExtension.Create( e ) ),

				new [] { FileExtensions.SBSAR }
			}.SelectMany( e => e ).ToImmutableHashSet();

			// Bus events for this handler arrive on a single thread, and the handler returns at
			// once.
			MessageBus.RegisterEventHandler< ModelVisualizerInitialized >( this.OnModelVisualizerInitializedDomainEventHandler, EventRegistrationOptions.ExecuteInSingleThread );
			}

		/// <summary>	Gets the reader priority. </summary>
		/// <value>	The priority. </value>
		public
			ImageReaderPriority
			Priority
		{
			get { return ImageReaderPriority.Default; }
		}

		/// <summary>	Gets a list of extensions supported by this reader. </summary>
		/// <value>	All supported extensions. </value>
		public
			IEnumerable<FileExtension>
			AllSupportedExtensions
		{
			get { return this.mExtensions; }
		}

		/// <summary>	Gets a list of supported model image extensions. </summary>
		/// <value>	The supported image extensions. </value>
		public
			IEnumerable<FileExtension>
			SupportedImageExtensions
		{
			get;
			private set;
		}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Occurs when previews generation changed. </summary>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			event SingleValueArgsEventHandler<IEnumerable<FileExtension>>
			PreviewsGenerationChanged;

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Check if the given extension is supported by this reader. </summary>
		///
		/// <param name="ext">	The file extension. </param>
		///
		/// <returns>	true if it supports, false if not. </returns>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			bool
			CanRead( FileExtension ext )
			{
			return this.mExtensions.Contains( ext );
			}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Reads a thumbnail for the given file path. </summary>
		/// <remarks>	The read opeation may fail if the file is corrupted or if it has not data, or if no
		/// 			supported reader support this extension. </remarks>
		///
		/// <param name="filePath">	Full pathname of the file. </param>
		///
		/// <returns>	The thumb. </returns>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			async
			Task< ThumbnailData >
			ReadThumbnailAsync( FilePath filePath, ThumbnailGenerationOptions options, CancellationToken cancellation )
			{
			// Every read waits on one shared lock, so thumbnails and full-size images are
			// generated one at a time, and cancelling the token abandons the wait.
			// ConfigureAwait(false) keeps the generation off the caller's context.
			using ( await this.mLock.AcquireLockAsync( cancellation ).ConfigureAwait( false ) )
				{
				// Thumbnails are square because the big side is used for both dimensions. For
				// example, 256 gives 256 by 256.
				return this.GenerateImageCore( filePath, cancellation, options.PreviewThumbBigSide, options.PreviewThumbBigSide );
				}
			}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Reads a full-size image for the given file path. </summary>
		/// <remarks>	The read opeation may fail if the file is corrupted. </remarks>
		///
		/// <param name="filePath">	Full pathname of the file. </param>
		///
		/// <returns>	The image. </returns>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		public
			async
			Task< BitmapSource >
			ReadFullSizeImageAsync( FilePath filePath, CancellationToken cancellation )
			{
			using ( await this.mLock.AcquireLockAsync( cancellation ).ConfigureAwait( false ) )
				{
				// Full-size images are always 800 by 800, and only the bitmap of the result is
				// returned.
				return this.GenerateImageCore( filePath, cancellation, ModelVisualizerImageReader.FullSizeWidth, ModelVisualizerImageReader.FullSizeHeight )
							   .Bitmap;
				}
			}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Generate image core. </summary>
		///
		/// <param name="filePath">	Full pathname of the file. </param>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		private
			ThumbnailData
			GenerateImageCore( FilePath filePath, CancellationToken cancellation, int width, int height )
			{
			// Only SBSAR goes to the substance path. Every other extension goes to Assimp, whether
			// or not CanRead accepts it.
			return filePath.FileExtension.IsSBSAR()
						   ? this.GenerateSBSARPreview( filePath, cancellation, width, height )
						   : this.GenerateAssimpSupportedFileImage( filePath, width, height, cancellation );
			}

		private
			ThumbnailData
			GenerateSBSARPreview( FilePath filePath, CancellationToken cancellation, int width, int height )
			{
			// Both the requested size and the 800 by 800 full size are passed on, whatever size
			// was asked for.
			var action = new GenerateSBSARThumbnailAction( new GenerateSBSARThumbnailActionParams( filePath, new Size( width, height ), new Size( ModelVisualizerImageReader.FullSizeWidth, ModelVisualizerImageReader.FullSizeHeight ), cancellation ) );

			return action.Execute();
			}

		private
			ThumbnailData
			GenerateAssimpSupportedFileImage( FilePath filePath, int width, int height, CancellationToken cancellation )
			{
			var action = new GenerateThumbnailWithAssimpAction( new GenerateAssimpSupportedFileImageActionParams( filePath, new Size( width, height ), new Size( ModelVisualizerImageReader.FullSizeWidth, ModelVisualizerImageReader.FullSizeHeight ), cancellation ) );

			return action.Execute();
			}

		///////////////////////////////////////////////////////////////////////////////////////////////////
		/// <summary>	Raises the previews generation changed event. </summary>
		///
		/// <param name="extensions">	The extensions whose previews must be regenerated. </param>
		///////////////////////////////////////////////////////////////////////////////////////////////////
		private
			void
			RaisePreviewsGenerationChanged( IEnumerable<FileExtension> extensions )
			{
			// The delegate is copied first so an unsubscription between the null check and the
			// call cannot cause a null invocation.
			var domainEvent = this.PreviewsGenerationChanged;
			domainEvent?.Invoke( this, new SingleValueEventArgs< IEnumerable< FileExtension > >( extensions ) );
			}

		private
			void
			OnModelVisualizerInitializedDomainEventHandler( ModelVisualizerInitialized evnt )
			{
			// The handler only queues work, so PreviewsGenerationChanged subscribers run on a pool
			// thread rather than the bus thread.
			Task.Run( () =>
			{
				// When both renderers changed, a single event covers all supported extensions
				// instead of two partial ones. When neither changed, nothing is raised.
				if ( evnt.HasAssimpVisualizerVersionChanged && evnt.HasSubstanceVisualizerVersionChanged )
					{
					this.RaisePreviewsGenerationChanged( ModelVisualizerSupportedExtensions.GetAllSupportedExtensions() );
					}
				else if ( evnt.HasAssimpVisualizerVersionChanged )
					{
					this.RaisePreviewsGenerationChanged( AssimpSupportedExtensions.Extensions.ToFileExtensions() );
					}
				else if ( evnt.HasSubstanceVisualizerVersionChanged )
					{
					this.RaisePreviewsGenerationChanged( new[] { FileExtensions.SBSAR } );
					}
			} );
			}
		}
}
