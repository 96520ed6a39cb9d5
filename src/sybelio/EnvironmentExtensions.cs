/*
 * Classifies the running Windows release by comparing the major and minor numbers of
 * OperatingSystem.Version. The exact checks pin both numbers, while the OrNewer checks also accept
 * any higher major number.
 */
using System;




namespace sybelio
{
  public static class EnvironmentExtensions
  {

    public static bool IsWinXP(this OperatingSystem os)
    {
      // True for any 5.x version, whatever the minor number.
      return os.Version.Major == 5;
    }
    
    public static bool IsWinXPOrNewer(this OperatingSystem os)
    {
      return os.Version.Major >= 5;
    }
    
    public static bool IsWinVista(this OperatingSystem os)
    {
      return os.Version.Major == 6 && os.Version.Minor == 0;
    }
    
    public static bool IsWinVistaOrNewer(this OperatingSystem os)
    {
      return os.Version.Major >= 6;
    }
    
    public static bool IsWin7(this OperatingSystem os)
    {
      return os.Version.Major == 6 && os.Version.Minor == 1;
    }
    
    public static bool IsWin7OrNewer(this OperatingSystem os)
    {
      // A higher major number passes regardless of the minor one, so 10.0 counts as newer than
      // 6.1, while 6.0 fails.
      return os.Version.Major > 6 || (os.Version.Major == 6 && os.Version.Minor >= 1);
    }
    
    public static bool IsWin8(this OperatingSystem os)
    {
      return os.Version.Major == 6 && os.Version.Minor == 2;
    }
    
    public static bool IsWin8OrNewer(this OperatingSystem os)
    {
      return os.Version.Major > 6 || (os.Version.Major == 6 && os.Version.Minor >= 2);
    }
  }
}
