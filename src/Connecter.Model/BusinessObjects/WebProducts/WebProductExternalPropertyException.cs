/*
 * Thrown by the web product external property value setter when that property is read only.
 */
using System;

namespace Connecter.Model.BusinessObjects.WebProducts
{
    public class WebProductExternalPropertyException : Exception
    {
        public WebProductExternalPropertyException (string message): base (message)
        {
            
        }
    }
}
