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
      // Equality may rest on the hash alone or on size and last write time alone, so no field is
      // shared by every pair of equal instances; a constant keeps equal instances on equal codes.
      return 0;
    }
  }
}
