namespace sybelio.IO
{
  /// <summary>
  /// How FileUtils.GetSizeReadable scales and names a size.
  /// </summary>
  public enum SuffixMode
  {
    /// <summary>Steps of 1024: B, KB, MB, GB, TB.</summary>
    SI,
    /// <summary>Steps of 1024, one letter: B, K, M, G, T.</summary>
    Short,
    /// <summary>Steps of 1024, whole words: Bytes, Kilobytes, ...</summary>
    Full,
    /// <summary>Steps of 1000: B, KB, MB, GB, TB.</summary>
    Decimal
  }
}
