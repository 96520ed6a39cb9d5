using Connecter.IO;
using Connecter.Services;
using sybelio.IO;
using System.ComponentModel.Composition;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using User = Connecter.Model.BusinessObjects.WebProducts.User;

namespace Connecter.Model.Items
{
}
