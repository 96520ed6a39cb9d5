/*
 * Converts the repository color attribute between its stored text and a RepositoryColor. Stored
 * values are JSON objects holding a color string and an apply-to-subfolders flag, and a value that
 * is not such JSON is read as a bare color string instead. Both setters assign the parsed color,
 * or null when it cannot be parsed, and the transaction is not used.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Connecter.Model.BusinessObjects;
using Newtonsoft.Json;
using sybelio.Diagnostics;

namespace Connecter.Model.Repositories
{
  public class ColorRepositoryAttributeDescriptor: IRepositoryAttributeDescriptor
  {
    public static RepositoryColor TryCreateColorFromAttributeValue(string attributeValue)
    {
      Color? color = null;
      var applyOnSubfolders = false;
      string colorString;
      var exceptions = new List<Exception>();
      try
      {
        var value = JsonConvert.DeserializeObject<RepositoryColorAttributeValue>(attributeValue);
        colorString = value.Color;
        applyOnSubfolders = value.ApplyToSubfolders;
      }
      catch (Exception e)
      {
        exceptions.Add(e);
        // Fallback for text that is not JSON, and also for JSON "null", where value is null and
        // reading Color throws; applyOnSubfolders stays false in both cases.
        colorString = attributeValue;
      }

      try
      {
        color = (Color)ColorConverter.ConvertFromString(colorString);
      }
      catch (Exception e)
      {
        exceptions.Add(e);
      }

      // Two exceptions mean both readings failed; when only the JSON reading fails but the bare
      // string parses, nothing is logged.
      if (exceptions.Count == 2)
        Log.Error(new AggregateException("Error while converting string attribute to Color", exceptions));

      return color.HasValue ? new RepositoryColor(color.Value, applyOnSubfolders) : null;
    }

    public static string SerializeToAttributeValue(RepositoryColor color)
    {
      var attributeValue = new RepositoryColorAttributeValue
      {
        Color = color.Color.ToString(),
        ApplyToSubfolders = color.ApplyOnSubfolders
      };
      return JsonConvert.SerializeObject(attributeValue);
    }

    public int Attribute
    {
      get { return RepositoryAttributeKeys.Color; }
    }

    public void SetAttribute(Repository repository, RepositoryAttribute attribute)
    {
      repository.Color = TryCreateColorFromAttributeValue(attribute.Value);
    }

    public void SetAttribute(Repository repository, RepositoryAttribute attribute, ITransaction transaction)
    {
      SetAttribute(repository, attribute);
    }

    public void UnsetAttribute(Repository repository)
    {
      repository.Color = null;
    }

    public void UnsetAttribute(Repository repository, ITransaction transaction)
    {
      UnsetAttribute(repository);
    }
  }

  public class RepositoryColorAttributeValue
  {
    public string Color { get; set; }
    public bool ApplyToSubfolders { get; set; }
  }
}
