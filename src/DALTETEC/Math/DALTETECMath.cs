namespace DALTETEC.Math
{
	/// <summary>
	/// Float maths helpers and constants of the maker's library.
	/// </summary>
	public static class DALTETECMath
	{
		/// <summary>Below this a length counts as zero ("no usable direction").</summary>
		public const float Epsilon = 1e-5f;
		/// <summary>Epsilon squared, for comparing squared lengths.</summary>
		public const float SqrEpsilon = Epsilon * Epsilon;
		/// <summary>Degrees to radians factor.</summary>
		public const float ToRadians = (float)(System.Math.PI / 180.0);
		/// <summary>Radians to degrees factor.</summary>
		public const float ToDegrees = (float)(180.0 / System.Math.PI);

		public static float Min(float a, float b) {
			return a < b ? a : b;
		}

		public static float Max(float a, float b) {
			return a > b ? a : b;
		}

		public static float Abs(float a) {
			return a < 0f ? -a : a;
		}

		/// <summary>-1 for negative values, else 1 (0 gives 1, as Unity's Mathf.Sign).</summary>
		public static float Sign(float a) {
			return a < 0f ? -1f : 1f;
		}

		/// <summary>Arc tangent in radians.</summary>
		public static float Atan(float a) {
			return (float)System.Math.Atan(a);
		}

		/// <summary>Tangent of an angle in radians.</summary>
		public static float Tan(float a) {
			return (float)System.Math.Tan(a);
		}
	}
}
