namespace Connecter.Teamwork.DataAccess
{
    #region Using directives
    using System;
    using System.Data.Common;
    using System.Data.Entity;

    using Newtonsoft.Json;
    using Connecter.Teamwork;

    using Npgsql;

    using InfoEntity = Connecter.Teamwork.EventEntity;
    #endregion

    /// <summary>
    /// Represents a workspace event.
    /// </summary>
    internal class WorkspaceEvent
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>
        /// The ID.
        /// </value>
        public long ID { get; set; }

        /// <summary>
        /// Gets or sets the originator GUID.
        /// </summary>
        /// <value>
        /// The originator GUID.
        /// </value>
        public string OriginatorGuid { get; set; }

        /// <summary>
        /// Gets or sets the transaction GUID.
        /// </summary>
        /// <value>
        /// The transaction GUID.
        /// </value>
        public Guid? TransactionGuid { get; set; }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>
        /// The timestamp.
        /// </value>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the event.
        /// </summary>
        /// <value>
        /// The event.
        /// </value>
        public byte[] Event { get; set; }
    }

    /// <summary>
    /// Context over a connection supplied by the caller, so this class never chooses the database
    /// itself.
    /// </summary>
    internal class LocalAttributesDatabaseContext : AttributesDatabaseContextBase
    {
        /// <summary> 
        /// Initializes a new instance of the <see cref="LocalAttributesDatabaseContext"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public LocalAttributesDatabaseContext(DbConnection connection) : base(connection)
        {
            // A null initializer stops Entity Framework from creating, migrating or checking the
            // schema, so the tables must already exist and match the model. The setting is static
            // per context type, so it covers every instance, and repeating it in each constructor
            // only sets it again.
            Database.SetInitializer<LocalAttributesDatabaseContext>(null);
        }
    }
}
