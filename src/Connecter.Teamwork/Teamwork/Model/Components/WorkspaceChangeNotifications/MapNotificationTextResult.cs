/*
 * Holds a notification's text and an optional user name; instances come only from the three
 * factory methods because the constructor is private, and the private setters are assigned only
 * there.
 */
namespace Connecter.Teamwork.Model.Components.WorkspaceChangeNotifications
{
  internal class MapNotificationTextResult
  { 
    public static MapNotificationTextResult Empty()
    {
      return new MapNotificationTextResult(null, null);
    }

    public static MapNotificationTextResult WithText(string text)
    {
      return new MapNotificationTextResult(text, null);
    }

    public static MapNotificationTextResult WithTextAndUser(string text, string userName)
    {
      return new MapNotificationTextResult(text, userName);
    }

    private MapNotificationTextResult(string text, string userName)
    {
      Text = text;
      UserName = userName;
    }

    /// <summary>
    /// Emptiness is judged on Text alone, so a WithTextAndUser result whose text is null or empty
    /// still reports IsEmpty even though UserName is set.
    /// </summary>
    public bool IsEmpty { get { return StringUtil.IsNullOrEmpty(Text); } }
    public string Text { get; private set; }
    public string UserName { get; private set; }
  }
}
