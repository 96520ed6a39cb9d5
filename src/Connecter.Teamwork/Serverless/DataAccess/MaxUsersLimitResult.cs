namespace Connecter.Teamwork.Serverless.DataAccess
{
    /// <summary>
    /// Contains result of <see cref="IActiveWorkspaceConnectionsDataProvider.GetMaxUsersLimit(IO.DirectoryPath)"/> method.
    /// </summary>
    internal class MaxUsersLimitResult
    {
        /// <summary>
        /// Gets max users count.
        /// </summary>
        public int MaxUsersCount { get; private set; }

        /// <summary>
        /// Returns information about workspace without max users limit.
        /// </summary>
        public static readonly MaxUsersLimitResult NotAvailable = new MaxUsersLimitResult(-1);

        /// <summary>
        /// Initializes new instance of <see cref="MaxUsersLimitResult"/> class.
        /// </summary>
        /// <param name="usersCount">Count of max users.</param>
        private MaxUsersLimitResult(int usersCount)
        {
            MaxUsersCount = usersCount;
        }

        /// <summary>
        /// Creates auser users count.
        /// </summary>
        /// <param name="usersCount">Count to get result of.</param>
        /// <returns>Result with selected users count.</returns>
        public static MaxUsersLimitResult WithCount(int usersCount)
        {
            return new MaxUsersLimitResult(usersCount);
        }

        /// <summary>
        /// Determines if limit of users is not available.
        /// </summary>
        public bool LimitNotAvailable
        {
            // Any count below one, including the -1 used by NotAvailable and a count of zero,
            // means no limit is applied.
            get { return MaxUsersCount < 1; }
        }
    }
} // Connecter.Teamwork.Serverless.DataAccess
