/*
 * Message that names a repository by the full path of its directory. Create reads that path from
 * an IRepository, and the parameterless constructor and public setter let the message be filled in
 * after construction, as JSON deserialization does.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.InterUserMessagingComponent
{
    class SelectRepositoryMessage
    {
        public static SelectRepositoryMessage Create(IRepository repository)
        {
            return new SelectRepositoryMessage(repository.DirectoryPath.FullPath);
        }

        public string RepositoryFullPath { get; set; }

        public SelectRepositoryMessage() { }
        public SelectRepositoryMessage(string repositoryFullPath)
        {
            RepositoryFullPath = repositoryFullPath;
        }
    }
}
