/*
 * Exposes one shared AttributesRoute, built once in the static constructor from
 * AttributesRoute.Default by chaining RouteToSharedAttributes with 2 and then 3.
 */
using Connecter.Model.BusinessObjects;


namespace Connecter.Teamwork.DataAccess
{
    public static class TagAttributesRoute
    {
        private static readonly AttributesRoute mInstance;
        public static AttributesRoute Instance { get { return mInstance; } }

        static TagAttributesRoute()
        {
            mInstance = AttributesRoute.Default.RouteToSharedAttributes(2)
                                                .RouteToSharedAttributes(3);
        }
    }
}
