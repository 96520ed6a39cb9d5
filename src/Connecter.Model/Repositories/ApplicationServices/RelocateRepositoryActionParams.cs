/*
 * Carries the repository to relocate and the progress sink that RelocateRepositoryAction notifies,
 * both set once in the constructor.
 */
using System;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories.ApplicationServices
{
  internal class RelocateRepositoryActionParams
  {
    public IRepository Repository { get; private set; }
    public IActionProgress<IRepository> Progress { get; private set; }

    public RelocateRepositoryActionParams(IRepository repository, IActionProgress<IRepository> progress)
    {
      Progress = progress;
      Repository = repository;
    }
  }
}
