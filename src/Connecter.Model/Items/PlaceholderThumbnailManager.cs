using Connecter.IO;
using Connecter.Services;
using sybelio.IO;
using System.ComponentModel.Composition;

namespace Connecter.Model.Items
{
}
