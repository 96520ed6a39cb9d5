using Connecter.Model.BusinessObjects;
using sybelio.Collections;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.Collections
{
	partial class ItemCollectionsGroupViewModel
	{
	}
}
