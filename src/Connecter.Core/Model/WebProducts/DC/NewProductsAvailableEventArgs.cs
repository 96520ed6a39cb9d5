/*
 * Event argument types for new web products, a lost connection and a restored connection. The
 * first two capture their data in the constructor and expose it read-only, while the third carries
 * no data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sybelio;
using Connecter.Model.BusinessObjects.WebProducts;

namespace Connecter.Model.WebProducts.DC
{
    public class NewProductsAvailableEventArgs : EventArgs
    {
        public IEnumerable<IWebProduct> NewProducts { get; private set; }

        public NewProductsAvailableEventArgs(IEnumerable<IWebProduct> newProducts)
        {
            // ToArray copies the products at construction, so later changes to the source do not
            // alter NewProducts; a null source throws ArgumentNullException here.
            NewProducts = newProducts.ToArray();
        }
    }

    public class ConnectionLostEventArgs : EventArgs
    {
        public Exception Exception { get; private set; }

        public ConnectionLostEventArgs(Exception exeption)
        {
            Exception = exeption;
        }
    }

    public class ConnectionRestoredEventArgs : EventArgs
    {

        public ConnectionRestoredEventArgs()
        {
        }

    }
}
