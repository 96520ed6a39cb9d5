/*
 * Option for a file status query: None (0) or ForceRefresh (1).
 */
namespace Connecter.Model.Items
{
  public enum GetFileContentStatusOptions
  {
    None = 0,
    ForceRefresh
  }
}
