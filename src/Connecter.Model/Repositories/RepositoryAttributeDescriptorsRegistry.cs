/*
 * Static lookup from an attribute key to the descriptor that applies or clears that attribute on a
 * repository, filled once in the static constructor with six descriptors.
 */
using System.Collections.Generic;

namespace Connecter.Model.Repositories
{
  public static class RepositoryAttributeDescriptorsRegistry
  {
    private static readonly Dictionary<int, IRepositoryAttributeDescriptor> mDescriptors;
    public static IReadOnlyDictionary<int, IRepositoryAttributeDescriptor> Descriptors
    {
      get { return mDescriptors; }
    }

    static RepositoryAttributeDescriptorsRegistry()
    {
      mDescriptors = new Dictionary<int, IRepositoryAttributeDescriptor>();

      AddDescriptor(new HiddenRepositoryAttributeDescriptor());
      AddDescriptor(new StarredRepositoryAttributeDescriptor());
      AddDescriptor(new ShowFilesInSubfoldersAttributeDescriptor());
      AddDescriptor(new CloudFolderRepositoryAttributeDescriptor());
      AddDescriptor(new ColorRepositoryAttributeDescriptor());
      AddDescriptor(new ItemsFiltersStatesAttributeDescriptor());
    }

    private static void AddDescriptor(IRepositoryAttributeDescriptor descriptor)
    {
      // Dictionary.Add throws on a repeated key, so two descriptors that share an Attribute value
      // make the type initializer fail.
      mDescriptors.Add(descriptor.Attribute, descriptor);
    }
  }
}
