namespace Connecter.Model
{
  /// <summary>
  /// A metadata attribute assigned to a file
  /// as a key value pair.
  /// </summary>
  public class MetadataAttribute
  {
    /// <summary>
    /// Name of the attribute, i.e. Width.
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// Value of the attribute, i.e. 60.
    /// </summary>
    public string Value { get; private set; }

    /// <summary>
    /// Both values are stored as plain strings; conversion happens only through the extension
    /// methods.
    /// </summary>
    public MetadataAttribute(string name, string value)
    {
      Name = name;
      Value = value;
    }

    public override string ToString()
    {
      return string.Format("{0}: {1}", Name, Value);
    }
  }
}
