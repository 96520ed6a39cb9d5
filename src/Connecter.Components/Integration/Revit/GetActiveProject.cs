/*
 * GetActiveProjectResponse carries a project name, set through its constructor or property; the
 * GetActiveProject request type has no members.
 */
namespace Connecter.Components.Integration.Revit
{
    public class GetActiveProjectResponse
    {
        public GetActiveProjectResponse()
        {
        }

        public GetActiveProjectResponse(string projectName)
        {
            this.ProjectName = projectName;
        }

        public string ProjectName { get; set; }
    }

    public class GetActiveProject
    {
    }
}
