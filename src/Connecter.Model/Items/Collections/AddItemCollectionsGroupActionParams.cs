/*
 * Carries one name string, set by the constructor and read-only outside the class.
 */
namespace Connecter.Model.Items.Collections
{
    class AddItemCollectionsGroupActionParams
    {
        public string Name { get; private set; }
        public AddItemCollectionsGroupActionParams(string name)
        {
            // Stored exactly as given; null or empty values are kept unchanged.
            Name = name;
        }
    }
}
