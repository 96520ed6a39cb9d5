using Connecter.Services;
using Connecter.IO;
using System.ComponentModel.Composition;

namespace Connecter.Model.Items
{
}
