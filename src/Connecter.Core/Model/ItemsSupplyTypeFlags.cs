using System;

namespace Connecter.Model
{
    /// <summary>
    /// Lifecycle of one items supply run; Cancelled, Faulted and Completed are end states.
    /// </summary>
    public enum ItemsSupplyActionState
    {
        None = 0,
        Supplying = 1,
        ReSupplying = 2,
        Cancelled = 3,
        Faulted = 4,
        Completed = 5,
    }

    /// <summary>
    /// [Important] Values in these enums are stored in UserSettings db
    /// If values in these enums are changed they must be converted on upgrade of the program
    /// </summary>
    [Flags]
    public enum ItemsSupplyType
    {
        Undefined = 0,
        SingleRepository = 1,
        RepositoryAndSubrepositories = 2,
        /// <summary>
        /// Composite mask; test with a bitwise AND rather than equality, since a stored value is
        /// one single flag.
        /// </summary>
        Repository = SingleRepository | RepositoryAndSubrepositories,
        WebProduct = 4,
        Tags = 8,
        SearchInAllRepositories = 16,
        SearchInTags = 32,
        SearchInSelectedTags = 64,
        SearchInSelectedRepository = 128,
        /// <summary>
        /// Combines all four search flags; for example 16 | 32 | 64 | 128 = 240.
        /// </summary>
        Search = SearchInAllRepositories | SearchInSelectedRepository | SearchInTags | SearchInSelectedTags,
        ItemPaths = 256,
        Statuses = 512,
        Collections = 1024,
        ExternalReferences = 2048
    }
}
