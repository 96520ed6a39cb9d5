namespace Connecter.Teamwork
{
    /// <summary>
    /// Settings for accessing hosted apis
    /// </summary>
    internal interface IHostedTeamworkSettings
    {
        #region Public properties

        /// <summary>
        /// Connecter app host
        /// </summary>
        string ConnecterAppHost { get; }

        /// <summary>
        /// Webcatalogs app host
        /// </summary>
        string WebCatalogsAppHost { get; }
        #endregion
    }
}
