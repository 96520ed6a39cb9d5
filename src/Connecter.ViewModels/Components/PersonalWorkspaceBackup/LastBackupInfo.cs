/*
 * Holds three preformatted display strings describing a backup. Only the constructor assigns them,
 * since each setter is private.
 */
namespace Connecter.ViewModels.Components.PersonalWorkspaceBackup
{
  class LastBackupInfo
  {
    public string Name
    {
      get;
      private set;
    }

    public string SizeText
    {
      get;
      private set;
    }

    public string CreatedText
    {
      get;
      private set;
    }

    public LastBackupInfo(
        string name,
        string sizeText,
        string createdText)
    {
      Name = name;
      SizeText = sizeText;
      CreatedText = createdText;
    }
  }
}
