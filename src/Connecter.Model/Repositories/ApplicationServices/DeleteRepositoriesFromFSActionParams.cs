/*
 * Holds the inputs of the delete-from-disk action: the recycle-bin flag, the repositories to
 * delete, and the progress sink that is notified for each one. Every value is set once in the
 * constructor.
 */
namespace Connecter.Model.Repositories.ApplicationServices
{
	using System;
	using System.Collections.Generic;

	using Connecter.Model.BusinessObjects;
	using Connecter.Model.Repositories;

	internal class DeleteRepositoriesFromFSActionParams
	{
		public bool MoveToRecycleBin
		{
			get;
			private set;
		}

		public IEnumerable<IRepository> Repositories
		{
			get;
			private set;
		}

		public IActionProgress<IRepository> Progress
		{
			get;
			private set;
		}

		public DeleteRepositoriesFromFSActionParams(bool moveToRecycleBin, IEnumerable<IRepository> viewModels, IActionProgress<IRepository> progress)
		{
			this.MoveToRecycleBin = moveToRecycleBin;
			this.Repositories = viewModels;
			this.Progress = progress;
		}
	}
}
