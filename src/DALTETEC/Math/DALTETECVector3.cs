namespace DALTETEC.Math
{
	/// <summary>
	/// A 3D vector of the maker's maths library. It converts implicitly to and from
	/// UnityEngine.Vector3, so the two mix freely; the mixed + and - operators below keep
	/// `Vector3 + DALTETECVector3` and `Vector3 - DALTETECVector3` from being ambiguous.
	/// </summary>
	public struct DALTETECVector3
	{
		public float x;
		public float y;
		public float z;

		public DALTETECVector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static DALTETECVector3 zero {
			get { return new DALTETECVector3(0f, 0f, 0f); }
		}

		public static DALTETECVector3 up {
			get { return new DALTETECVector3(0f, 1f, 0f); }
		}

		public static DALTETECVector3 forward {
			get { return new DALTETECVector3(0f, 0f, 1f); }
		}

		public float magnitude {
			get { return (float)System.Math.Sqrt((double)x * x + (double)y * y + (double)z * z); }
		}

		public float sqrMagnitude {
			get { return x * x + y * y + z * z; }
		}

		/// <summary>
		/// Makes this vector unit length, in place. A vector too short to have a direction
		/// becomes zero.
		/// </summary>
		public void Normalize() {
			float length = magnitude;
			if (length > DALTETECMath.Epsilon) {
				x /= length;
				y /= length;
				z /= length;
			} else {
				x = 0f;
				y = 0f;
				z = 0f;
			}
		}

		public static DALTETECVector3 Cross(DALTETECVector3 a, DALTETECVector3 b) {
			return new DALTETECVector3(
				a.y * b.z - a.z * b.y,
				a.z * b.x - a.x * b.z,
				a.x * b.y - a.y * b.x);
		}

		/// <summary>
		/// The angle between the two directions in degrees, 0 to 180; 0 when either vector is
		/// too short to have a direction.
		/// </summary>
		public static float Angle(DALTETECVector3 a, DALTETECVector3 b) {
			double lengths = System.Math.Sqrt(((double)a.x * a.x + (double)a.y * a.y + (double)a.z * a.z) *
				((double)b.x * b.x + (double)b.y * b.y + (double)b.z * b.z));
			if (lengths < 1e-15) {
				return 0f;
			}
			double cos = ((double)a.x * b.x + (double)a.y * b.y + (double)a.z * b.z) / lengths;
			if (cos > 1.0) {
				cos = 1.0;
			} else if (cos < -1.0) {
				cos = -1.0;
			}
			return (float)(System.Math.Acos(cos) * (180.0 / System.Math.PI));
		}

		/// <summary>Linear blend from a (t = 0) to b (t = 1); t is clamped to 0..1.</summary>
		public static DALTETECVector3 Lerp(DALTETECVector3 a, DALTETECVector3 b, float t) {
			if (t < 0f) {
				t = 0f;
			} else if (t > 1f) {
				t = 1f;
			}
			return new DALTETECVector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		public static DALTETECVector3 operator +(DALTETECVector3 a, DALTETECVector3 b) {
			return new DALTETECVector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static DALTETECVector3 operator -(DALTETECVector3 a, DALTETECVector3 b) {
			return new DALTETECVector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		// Mixed operands: an exact match, so neither conversion is needed (Barrel.cs,
		// ThirdPersonController.cs).
		public static DALTETECVector3 operator +(UnityEngine.Vector3 a, DALTETECVector3 b) {
			return new DALTETECVector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static DALTETECVector3 operator -(UnityEngine.Vector3 a, DALTETECVector3 b) {
			return new DALTETECVector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static DALTETECVector3 operator *(DALTETECVector3 v, float s) {
			return new DALTETECVector3(v.x * s, v.y * s, v.z * s);
		}

		public static DALTETECVector3 operator *(float s, DALTETECVector3 v) {
			return new DALTETECVector3(v.x * s, v.y * s, v.z * s);
		}

		public static implicit operator DALTETECVector3(UnityEngine.Vector3 v) {
			return new DALTETECVector3(v.x, v.y, v.z);
		}

		public static implicit operator UnityEngine.Vector3(DALTETECVector3 v) {
			return new UnityEngine.Vector3(v.x, v.y, v.z);
		}

		/// <summary>"(x, y, z)" with one decimal, as Unity prints vectors.</summary>
		public override string ToString() {
			System.IFormatProvider f = System.Globalization.CultureInfo.InvariantCulture;
			return "(" + x.ToString("F1", f) + ", " + y.ToString("F1", f) + ", " + z.ToString("F1", f) + ")";
		}
	}
}
