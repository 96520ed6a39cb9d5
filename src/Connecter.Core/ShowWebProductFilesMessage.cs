/*
 * Message asking for a web product's files to be shown; the product is an untyped object, set only
 * by the constructor.
 */
namespace Connecter
{
    public class ShowWebProductFilesMessage
    {
        public object WebProduct
        {
            get;
            private set;
        }

        public ShowWebProductFilesMessage(object webProduct)
        {
            WebProduct = webProduct;
        }
    }
}
