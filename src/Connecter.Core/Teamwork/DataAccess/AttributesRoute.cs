/*
 * Decides whether an attribute key goes to the shared or the local attribute store: keys in the
 * set go to Shared, all others to Local. Routes never change after construction. The RouteTo
 * methods return altered copies, so the static Default, which shares only CloudFolder, is left as
 * it is.
 */
using System.Collections.Generic;
using Connecter.Model;

namespace Connecter.Teamwork.DataAccess
{
    public class AttributesRoute
    {
        public static readonly AttributesRoute Default = new AttributesRoute( RepositoryAttributeKeys.CloudFolder );

        private readonly HashSet<int> mSharedAttributes;

        AttributesRoute()
        {
            mSharedAttributes = new HashSet<int>( );
        }

        AttributesRoute( int sharedAttribute )
        {
            mSharedAttributes = new HashSet<int>( new[] { sharedAttribute } );
        }

        AttributesRoute( IEnumerable<int> sharedAttributes )
        {
            mSharedAttributes = new HashSet<int>( sharedAttributes );
        }

        public AttributesDestination GetDestinationFor( int attribute )
        {
            return mSharedAttributes.Contains( attribute ) ? AttributesDestination.Shared : AttributesDestination.Local;
        }

        /// <summary>
        /// Adding a key that is already shared gives a copy that routes the same as this one.
        /// </summary>
        public AttributesRoute RouteToSharedAttributes( int attribute )
        {
            var clone = new AttributesRoute(  );
            clone.mSharedAttributes.AddRange( this.mSharedAttributes );
            clone.mSharedAttributes.Add( attribute );
            return clone;
        }

        /// <summary>
        /// Removing a key that is not shared changes nothing in the copy. Removing CloudFolder from
        /// Default gives a route where every key is Local.
        /// </summary>
        public AttributesRoute RouteToLocalAttributes( int attribute )
        {
            var clone = new AttributesRoute( );
            clone.mSharedAttributes.AddRange( this.mSharedAttributes );
            clone.mSharedAttributes.Remove( attribute );
            return clone;
        }
    }
}
