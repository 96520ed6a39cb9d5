/*
 * Message asking for a web product's gallery to be shown; the product is an untyped object, set
 * only by the constructor.
 */
namespace Connecter
{
    public class ShowWebProductGalleryMessage
    {
        public object WebProduct
        {
            get;
            private set;
        }

        public ShowWebProductGalleryMessage(object webProduct)
        {
            WebProduct = webProduct;
        }
    }
}
