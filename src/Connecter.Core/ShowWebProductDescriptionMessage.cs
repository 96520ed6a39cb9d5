/*
 * Message asking for a web product's description to be shown; the product is an untyped object,
 * set only by the constructor.
 */
namespace Connecter
{
    public class ShowWebProductDescriptionMessage
    {
        public object WebProduct
        {
            get;
            private set;
        }

        public ShowWebProductDescriptionMessage(object webProduct)
        {
            WebProduct = webProduct;
        }
    }
}
