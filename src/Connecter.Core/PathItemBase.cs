/*
 * Equality base for path value types. Each subclass supplies comparisons against its own type and
 * against plain strings, plus a matching hash, and the base routes Equals, GetHashCode, == and !=
 * to them.
 */
using System;

namespace Connecter {

	public abstract class PathItemBase<T> : IEquatable<T> where T : PathItemBase<T> {

		public bool Equals( T other ) => other == null ? false : EqualsCore( other );

		public bool Equals( string value ) => value != null && EqualsCore( value );

		/// <summary>
		/// Dispatches on the runtime type: a T compares through EqualsCore(T), a string through
		/// EqualsCore(string), and anything else falls back to reference equality.
		/// </summary>
		public override bool Equals( object obj ) {
			var v = obj as T;
			if( v != null )
				return Equals( v );
			var s = obj as string;
			if( s != null )
				return Equals( s );
			return base.Equals( obj );
		}

		public override int GetHashCode() => GetHashCodeCore();

		public static bool operator ==( PathItemBase<T> lhs, PathItemBase<T> rhs ) {
			// Two nulls are equal, and null never equals a non-null; otherwise rhs, typed as the
			// base class, reaches Equals(object), which casts it back to T.
			return ReferenceEquals( lhs, null ) ? ReferenceEquals( rhs, null ) : lhs.Equals( rhs );
		}

		public static bool operator !=( PathItemBase<T> lhs, PathItemBase<T> rhs ) => ( lhs == rhs ) == false;

		protected abstract bool EqualsCore( T other );

		protected abstract bool EqualsCore( string value );

		protected abstract int GetHashCodeCore();
	}
}
