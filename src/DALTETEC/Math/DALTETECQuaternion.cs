namespace DALTETEC.Math
{
	/// <summary>
	/// A rotation as a unit quaternion, with Unity's conventions: q * v rotates v, a * b applies
	/// b first, angles are in degrees. Converts implicitly to and from UnityEngine.Quaternion.
	/// </summary>
	public struct DALTETECQuaternion
	{
		internal float x;
		internal float y;
		internal float z;
		internal float w;

		internal DALTETECQuaternion(float x, float y, float z, float w) {
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static DALTETECQuaternion identity {
			get { return new DALTETECQuaternion(0f, 0f, 0f, 1f); }
		}

		/// <summary>
		/// A turn of angle degrees about axis (any length; right-hand rule as in Unity, so 90
		/// about up takes forward to right). A zero axis gives the identity.
		/// </summary>
		public static DALTETECQuaternion AngleAxis(float angle, DALTETECVector3 axis) {
			double length = System.Math.Sqrt((double)axis.x * axis.x + (double)axis.y * axis.y + (double)axis.z * axis.z);
			if (length < 1e-12) {
				return identity;
			}
			double half = angle * (System.Math.PI / 180.0) * 0.5;
			double s = System.Math.Sin(half) / length;
			return new DALTETECQuaternion((float)(axis.x * s), (float)(axis.y * s), (float)(axis.z * s), (float)System.Math.Cos(half));
		}

		/// <summary>The opposite rotation.</summary>
		public DALTETECQuaternion inverse {
			get {
				float n = x * x + y * y + z * z + w * w;
				if (n <= 0f) {
					return identity;
				}
				return new DALTETECQuaternion(-x / n, -y / n, -z / n, w / n);
			}
		}

		/// <summary>The rotation b followed by a.</summary>
		public static DALTETECQuaternion operator *(DALTETECQuaternion a, DALTETECQuaternion b) {
			return new DALTETECQuaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		/// <summary>v rotated by q.</summary>
		public static DALTETECVector3 operator *(DALTETECQuaternion q, DALTETECVector3 v) {
			// v + 2w(u x v) + 2u x (u x v), with u the vector part.
			float tx = 2f * (q.y * v.z - q.z * v.y);
			float ty = 2f * (q.z * v.x - q.x * v.z);
			float tz = 2f * (q.x * v.y - q.y * v.x);
			return new DALTETECVector3(
				v.x + q.w * tx + (q.y * tz - q.z * ty),
				v.y + q.w * ty + (q.z * tx - q.x * tz),
				v.z + q.w * tz + (q.x * ty - q.y * tx));
		}

		public static implicit operator UnityEngine.Quaternion(DALTETECQuaternion q) {
			return new UnityEngine.Quaternion(q.x, q.y, q.z, q.w);
		}

		public static implicit operator DALTETECQuaternion(UnityEngine.Quaternion q) {
			return new DALTETECQuaternion(q.x, q.y, q.z, q.w);
		}
	}
}
