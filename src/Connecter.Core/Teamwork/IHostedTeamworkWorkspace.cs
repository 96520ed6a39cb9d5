/*
 * A hosted teamwork workspace identified by a numeric ID and a System.Guid, exposing its database
 * name, connection string and login credentials.
 */
using System;

using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork
{
    public interface IHostedTeamworkWorkspace : ITeamworkWorkspace
    {
        long ID { get; }
        Guid Guid { get; }
        string DatabaseName { get; }
        string ConnectionString { get; }
        TeamworkServerLoginCredentials LoginCredentials { get; }
    }
}
