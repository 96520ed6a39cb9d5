using System;




namespace sybelio.IO
{
  public class FileIdentity : ValueObject<FileIdentity>
  {  
    public long FileSize
    {
      get;
      private set;
    }
    
    public DateTime LastWriteTime
    {
      get;
      private set;
    }
    
    public string Hash
    {
      get;
      private set;
    }
    
    //
    //
    //
    
    public FileIdentity(long size, DateTime lastWriteTime, string hash)
    {
      this.FileSize = size;
      this.LastWriteTime = lastWriteTime;
      this.Hash = hash;
    }
   
    //
    //
    //
     
    protected override bool EqualsCore(FileIdentity other)
    {
      // The hash decides only when both sides have one. Otherwise size and last write time must
      // both match.
      if (string.IsNullOrEmpty(this.Hash) == false
          && string.IsNullOrEmpty(other.Hash) == false)
      {
        return string.Equals(Hash, other.Hash, StringComparison.OrdinalIgnoreCase);
      }
      else
      {
        return FileSize == other.FileSize
               && LastWriteTime == other.LastWriteTime;
      }
    }
    
    //
    //

    protected override int GetHashCodeCore()
    {
      // Multiplication binds tighter than ^, so this is (size hash * 397) ^ time hash. The product
      // wraps on overflow without error.
      return FileSize.GetHashCode() * 397 ^ LastWriteTime.GetHashCode();
    }
  }
}
