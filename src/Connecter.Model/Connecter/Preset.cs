using System.Collections.Immutable;

namespace Connecter
{
}
