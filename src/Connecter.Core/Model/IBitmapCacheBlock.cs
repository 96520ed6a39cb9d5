/*
 * Declares a cache of WPF BitmapSource images keyed by long, with a TryGet lookup.
 */
using System.Windows.Media.Imaging;

namespace Connecter.Model
{
	public interface IBitmapCacheBlock
	{
		void Add(long key, BitmapSource bmp);
		void Remove(long key);

		bool TryGet(long key, out BitmapSource bmp);
		void Clear();
	}
}
