/*
 * Plain data holder pairing a record and product ID and product name with a file's full path. It
 * has no behaviour.
 */
namespace Connecter.DataAccess.WebProducts
{
    public class ProductPhisicalFileInfo
    {
        public long ID { get; set; }
        public long ProductID { get; set; }
        public string ProductName { get; set; }

        public string FullPath { get; set; }

        public ProductPhisicalFileInfo( )
        {
        }

    }
}
