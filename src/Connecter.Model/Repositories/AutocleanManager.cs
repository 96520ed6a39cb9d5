using Connecter.Model.BusinessObjects;
using Connecter.Services;
using System.ComponentModel.Composition;
using User = Connecter.Model.BusinessObjects.WebProducts.User;

namespace Connecter.Model.Repositories
{
}
