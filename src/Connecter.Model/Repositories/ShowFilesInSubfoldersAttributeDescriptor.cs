/*
 * Reads and writes the show-files-in-subfolders attribute, whose value is either the plain text
 * "True" or "False" or a JSON object with enabled and apply-on-subfolders flags. The plain setters
 * assign Repository.ShowFilesInSubfolders directly, while the transactional ones go through
 * SetShowFilesInSubfolders with the transaction. Unsetting always means Disabled.
 */
using System;
using Connecter.Model.BusinessObjects;
using Newtonsoft.Json;
using sybelio.Diagnostics;

namespace Connecter.Model.Repositories
{
  public class ShowFilesInSubfoldersAttributeDescriptor : IRepositoryAttributeDescriptor
  {
    public static string SerializeToAttributeValue(ShowFilesInSubfoldersData value)
    {
      var attrVal = new ShowFilesInSubfoldersAttributeValue
      {
        IsEnabled = value.IsEnabled,
        ApplyOnSubfolders = value.ApplyOnSubfolders
      };

      // Produces the JSON form that GetValue reads back through
      // TryCreateShowFilesInSubfoldersAttributeValue.
      return JsonConvert.SerializeObject(attrVal);
    }

    public static ShowFilesInSubfoldersData TryCreateShowFilesInSubfoldersAttributeValue(string attributeValue)
    {
      try
      {
        var value = JsonConvert.DeserializeObject<ShowFilesInSubfoldersAttributeValue>(attributeValue);
        return new ShowFilesInSubfoldersData(value.IsEnabled, value.ApplyOnSubfolders);
      }
      catch (Exception e)
      {
        // Any parse failure, including JSON "null" where value is null, is logged and falls
        // through to Disabled rather than propagating.
        Log.Error(e, "Error while deserializend ShowFilesInSubfoldersAttributeValue");
      }

      return ShowFilesInSubfoldersData.Disabled;
    }

    public int Attribute
    {
      get { return RepositoryAttributeKeys.ShowFilesInSubfolders; }
    }

    public void SetAttribute(Repository repository, RepositoryAttribute attribute)
    {
      repository.ShowFilesInSubfolders = GetValue(attribute);
    }

    public void SetAttribute(Repository repository, RepositoryAttribute attribute, ITransaction transaction)
    {
      repository.SetShowFilesInSubfolders(transaction, GetValue(attribute));
    }

    public void UnsetAttribute(Repository repository)
    {
      repository.ShowFilesInSubfolders = ShowFilesInSubfoldersData.Disabled;
    }

    public void UnsetAttribute(Repository repository, ITransaction transaction)
    {
      repository.SetShowFilesInSubfolders(transaction, ShowFilesInSubfoldersData.Disabled);
    }

    private ShowFilesInSubfoldersData GetValue(RepositoryAttribute attribute)
    {
      // Exact, case-sensitive match against "True" and "False"; other spellings such as "true" go
      // on to the JSON reading.
      if (attribute.Value == bool.TrueString)
        return ShowFilesInSubfoldersData.Enabled;
      if (attribute.Value == bool.FalseString)
        return ShowFilesInSubfoldersData.Disabled;

      return TryCreateShowFilesInSubfoldersAttributeValue(attribute.Value);
    }
  }

  public class ShowFilesInSubfoldersAttributeValue
  {
    public bool IsEnabled { get; set; }
    public bool ApplyOnSubfolders { get; set; }
  }
}
