/*
 * Immutable pair of creation and last-write times, compared by value through the ValueObject base.
 */
using System;

namespace Connecter.IO {
	public class DirectoryTimestamp : sybelio.ValueObject<DirectoryTimestamp> {

		/// <summary>
		/// Empty leaves both fields at default(DateTime).
		/// </summary>
		public static readonly DirectoryTimestamp Empty = new DirectoryTimestamp();
		public readonly DateTime CreationTime;
		public readonly DateTime LastWriteTime;

		DirectoryTimestamp() {
		}

		public DirectoryTimestamp( DateTime creationTime, DateTime lastWriteTime ) {
			CreationTime = creationTime;
			LastWriteTime = lastWriteTime;
		}

		protected override bool EqualsCore( DirectoryTimestamp other ) {
			return CreationTime == other.CreationTime && LastWriteTime == other.LastWriteTime;
		}

		protected override int GetHashCodeCore() {
			// unchecked lets the multiply-and-xor combination wrap on overflow instead of throwing
			// in checked builds.
			unchecked {
				var hashCode = CreationTime.GetHashCode();
				hashCode = ( hashCode * 397 ) ^ LastWriteTime.GetHashCode();
				return hashCode;
			}
		}
	}
}
