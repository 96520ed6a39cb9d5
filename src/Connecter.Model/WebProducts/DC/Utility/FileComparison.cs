/*
 * Four explicit int codes for comparing two files: equal, not equal, newer, older.
 */
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects.WebProducts;
using sybelio.api.Rest.Data.Items;

namespace Connecter.Model.WebProducts.DC.Utility
{
    enum FileComparison : int
    {
        EQUAL = 0,
        NOT_EQUAL = 1,
        NEWER = 2,
        OLDER = 3
    }
}
