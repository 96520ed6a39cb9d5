/*
 * Declares a named resource package with a description, file types and a position index.
 */
using System;

namespace Connecter.Model.BusinessObjects.WebProducts
{
    public interface IDCResourcePackage
    {

        string Name { get; }
        string Description { get; }
        string FileTypes { get; }

        int Index { get; }
    }
}
