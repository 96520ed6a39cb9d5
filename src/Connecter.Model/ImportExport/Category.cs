/*
 * Holds one settable string ID for an import/export category.
 */
using System.Xml.Serialization;
using Connecter.Model.BusinessObjects;
using Connecter.IO;

namespace Connecter.Model.ImportExport
{
    public class Category
    {
        public string ID { get; set; }
    }
}
