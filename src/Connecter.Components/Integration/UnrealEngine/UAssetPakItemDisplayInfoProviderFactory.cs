/*
 * MEF-exported factory, shared as a single instance, that offers the "UE ASSET PROPERTIES" panel
 * for items where IsCuapFile is true. Each Create call builds a new provider for one item and
 * cancellation token, passing along the imported file content service.
 */
using System.ComponentModel.Composition;
using System.Threading;
using Connecter.Model.BusinessObjects;
using Connecter.IO;
using Connecter.UI.Items;

namespace Connecter.Components.Integration.UnrealEngine
{
	[Export(typeof(IItemDisplayInfoProviderFactory))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class UAssetPakItemDisplayInfoProviderFactory : IItemDisplayInfoProviderFactory
	{
		private readonly IFileContentService mFileContentService;

		public string Title
		{
			get { return "UE ASSET PROPERTIES"; }
		}

		[ImportingConstructor]
		public UAssetPakItemDisplayInfoProviderFactory(IFileContentService fileContentService)
			: base()
		{
			this.mFileContentService = fileContentService;
		}

		public bool SupportsItem(IBaseItem item)
		{
			return item.IsCuapFile();
		}

		public IItemDisplayInfoProvider Create(IBaseItem item, CancellationToken cancellation)
		{
			return new UAssetPakItemDisplayInfoProvider(this.mFileContentService, item, cancellation);
		}
	}
}
