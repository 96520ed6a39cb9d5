/*
 * Immutable HSV triple that compares equal on all three components; the hash mixes only S and V,
 * which still agrees with equality because equal colors share S and V.
 */
using sybelio;

namespace Connecter.Media
{
	public class HsvColor : ValueObject<HsvColor>
	{
		public double H { get; private set; }

		public double S { get; private set; }

		public double V { get; private set; }

		public HsvColor(double h, double s, double v)
		{
			H = h;
			S = s;
			V = v;
		}

		protected override bool EqualsCore(HsvColor other)
		{
			return H == other.H && S == other.S && V == other.V;
		}

		protected override int GetHashCodeCore()
		{
			unchecked
			{
				return (S.GetHashCode()*397) ^ V.GetHashCode();
			}
		}
	}
}
