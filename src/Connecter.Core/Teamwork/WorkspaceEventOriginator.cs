/*
 * Identifies who caused a workspace event: either a user, with ID and name, or an application,
 * with its Guid. The constructor is private, so the two factory methods are the only way to build
 * one, and each fills exactly one of UserInfo and ApplicationGuid, leaving the other null.
 */
using System;

namespace Connecter.Teamwork
{
  public class WorkspaceEventOriginator
  {
    public static WorkspaceEventOriginator User(long userID, string userName)
    {
      return new WorkspaceEventOriginator(WorkspaceEventOriginatorType.User, new WorkspaceEventUserOriginator(userID, userName), null);
    }

    public static WorkspaceEventOriginator Application(Guid applicationGuid)
    {
      return new WorkspaceEventOriginator(WorkspaceEventOriginatorType.Application, null, applicationGuid);
    }

    public WorkspaceEventOriginatorType Type { get; private set; }
    public WorkspaceEventUserOriginator UserInfo { get; private set; }
    public Guid? ApplicationGuid { get; private set; }

    private WorkspaceEventOriginator(WorkspaceEventOriginatorType type, WorkspaceEventUserOriginator userInfo, Guid? applicationGuid)
    {
      Type = type;
      UserInfo = userInfo;
      ApplicationGuid = applicationGuid;
    }
  }

  /// <summary>
  /// Holds the ID and name of the user behind a user-originated event.
  /// </summary>
  public class WorkspaceEventUserOriginator
  {
    public long ID { get; private set; }
    public string UserName { get; private set; }

    public WorkspaceEventUserOriginator(long id, string userName)
    {
      ID = id;
      UserName = userName;
    }
  }
}
