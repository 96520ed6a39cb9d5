using Connecter.Commands;
using Connecter.Model.BusinessObjects;
using Connecter.Navigation;
using Connecter.Services;
using Connecter.Repository;
using System.ComponentModel.Composition;
using User = Connecter.Model.BusinessObjects.User;

namespace Connecter.Model.Repositories
{
}
