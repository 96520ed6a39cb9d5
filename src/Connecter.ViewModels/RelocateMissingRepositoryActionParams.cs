/*
 * Immutable holder for the repository that RelocateMissingRepositoryAction reads in its
 * constructor.
 */
using Connecter.Model.BusinessObjects;

using sybelio.IO;

namespace Connecter.ViewModels
{
	internal class RelocateMissingRepositoryActionParams
	{
		public IRepository Repository
		{
			get;
			private set;
		}

		public RelocateMissingRepositoryActionParams(IRepository repository)
		{
			Repository = repository;
		}
	}
}
