/*
 * Declares a node in a web category tree, with a full name, a product count, and children
 * reachable by index.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Connecter.Model.BusinessObjects.WebProducts
{
	public interface IWebCategory : INotifyPropertyChanged
	{
		long ID { get; }
		string Name { get; }
		string FullName { get; }

		int ProductsCount { get; }

		int ChildrenCount { get; }
		IWebCategory Parent { get; }
		IEnumerable<IWebCategory> Children { get; }

		IWebCategory GetChild(int index);
	}
}
