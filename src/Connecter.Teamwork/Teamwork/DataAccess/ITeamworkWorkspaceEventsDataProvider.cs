namespace Connecter.Teamwork.DataAccess
{
    using System.Collections.Generic;
    using System.Data.Entity;

    using Connecter.DataAccess;

    using InfoEntity = Connecter.Teamwork.EventEntity;

    /// <summary>
    /// Provides data access to workspace events, including adding new events.
    /// </summary>
    internal interface ITeamworkWorkspaceEventsDataProvider : IReadOnlyWorkspaceEventsDataProvider
    {
        /// <summary>
        /// Adds the specified events.
        /// </summary>
        /// <param name="events">The events.</param>
        void Add(IEnumerable<IWorkspaceEvent> events);
    }
}
