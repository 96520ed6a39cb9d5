using Connecter.Teamwork.Serverless.DataAccess;

namespace Connecter.Teamwork.DataAccess
{
    /// <summary>
    /// Used for loading application specific data in the teamwork module.
    /// </summary>
    internal interface ITeamworkSettingsDataProvider
    {
        /// <summary>
        /// Gets the unique id of the application.
        /// </summary>
        string GetApplicationGUID();
    }
}
