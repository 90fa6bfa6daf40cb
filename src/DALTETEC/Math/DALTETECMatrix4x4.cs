namespace DALTETEC.Math
{
	/// <summary>
	/// A 4x4 transform with Unity's conventions: it acts on column vectors, so M * p transforms
	/// the point p and A * B applies B first; TRS is translation * rotation * scale. Converts
	/// implicitly from UnityEngine.Matrix4x4 (bind poses, localToWorldMatrix).
	/// </summary>
	public struct DALTETECMatrix4x4
	{
		// mRC: row R, column C.
		internal float m00, m01, m02, m03;
		internal float m10, m11, m12, m13;
		internal float m20, m21, m22, m23;
		internal float m30, m31, m32, m33;

		public static DALTETECMatrix4x4 identity {
			get {
				DALTETECMatrix4x4 m = new DALTETECMatrix4x4();
				m.m00 = 1f;
				m.m11 = 1f;
				m.m22 = 1f;
				m.m33 = 1f;
				return m;
			}
		}

		/// <summary>Moves by pos, rotates by rot and scales by scale (scale applied first).</summary>
		public static DALTETECMatrix4x4 TRS(DALTETECVector3 pos, DALTETECQuaternion rot, DALTETECVector3 scale) {
			float x = rot.x, y = rot.y, z = rot.z, w = rot.w;
			DALTETECMatrix4x4 m = new DALTETECMatrix4x4();
			m.m00 = (1f - 2f * (y * y + z * z)) * scale.x;
			m.m10 = (2f * (x * y + w * z)) * scale.x;
			m.m20 = (2f * (x * z - w * y)) * scale.x;
			m.m01 = (2f * (x * y - w * z)) * scale.y;
			m.m11 = (1f - 2f * (x * x + z * z)) * scale.y;
			m.m21 = (2f * (y * z + w * x)) * scale.y;
			m.m02 = (2f * (x * z + w * y)) * scale.z;
			m.m12 = (2f * (y * z - w * x)) * scale.z;
			m.m22 = (1f - 2f * (x * x + y * y)) * scale.z;
			m.m03 = pos.x;
			m.m13 = pos.y;
			m.m23 = pos.z;
			m.m33 = 1f;
			return m;
		}

		/// <summary>
		/// A transform placed at eye whose +Z axis points at target and whose +Y leans toward up.
		/// When target is at eye the rotation is the identity; when the view runs along up another
		/// side axis is chosen.
		/// </summary>
		public static DALTETECMatrix4x4 LookAt(DALTETECVector3 eye, DALTETECVector3 target, DALTETECVector3 up) {
			DALTETECMatrix4x4 m = identity;
			m.m03 = eye.x;
			m.m13 = eye.y;
			m.m23 = eye.z;
			DALTETECVector3 forward = target - eye;
			forward.Normalize();
			if (forward.sqrMagnitude == 0f) {
				return m;
			}
			DALTETECVector3 right = DALTETECVector3.Cross(up, forward);
			if (right.sqrMagnitude < DALTETECMath.SqrEpsilon) {
				right = DALTETECVector3.Cross(new DALTETECVector3(0f, 0f, 1f), forward);
				if (right.sqrMagnitude < DALTETECMath.SqrEpsilon) {
					right = DALTETECVector3.Cross(new DALTETECVector3(1f, 0f, 0f), forward);
				}
			}
			right.Normalize();
			DALTETECVector3 newUp = DALTETECVector3.Cross(forward, right);
			m.m00 = right.x;
			m.m10 = right.y;
			m.m20 = right.z;
			m.m01 = newUp.x;
			m.m11 = newUp.y;
			m.m21 = newUp.z;
			m.m02 = forward.x;
			m.m12 = forward.y;
			m.m22 = forward.z;
			return m;
		}

		/// <summary>The translation part.</summary>
		public DALTETECVector3 position {
			get { return new DALTETECVector3(m03, m13, m23); }
		}

		/// <summary>The lengths of the three axes (the scale, sign not kept).</summary>
		public DALTETECVector3 scale {
			get {
				return new DALTETECVector3(
					Length(m00, m10, m20),
					Length(m01, m11, m21),
					Length(m02, m12, m22));
			}
		}

		/// <summary>Where the transform sends the +Z direction (the third column, scale kept).</summary>
		public DALTETECVector3 zAxis {
			get { return new DALTETECVector3(m02, m12, m22); }
		}

		/// <summary>The rotation part, with the scale taken out of the axes.</summary>
		public DALTETECQuaternion rotation {
			get {
				float sx = Length(m00, m10, m20);
				float sy = Length(m01, m11, m21);
				float sz = Length(m02, m12, m22);
				if (sx == 0f || sy == 0f || sz == 0f) {
					return DALTETECQuaternion.identity;
				}
				double a00 = m00 / sx, a10 = m10 / sx, a20 = m20 / sx;
				double a01 = m01 / sy, a11 = m11 / sy, a21 = m21 / sy;
				double a02 = m02 / sz, a12 = m12 / sz, a22 = m22 / sz;
				double x, y, z, w;
				double trace = a00 + a11 + a22;
				if (trace > 0.0) {
					double s = System.Math.Sqrt(trace + 1.0) * 2.0;
					w = 0.25 * s;
					x = (a21 - a12) / s;
					y = (a02 - a20) / s;
					z = (a10 - a01) / s;
				} else if (a00 > a11 && a00 > a22) {
					double s = System.Math.Sqrt(1.0 + a00 - a11 - a22) * 2.0;
					w = (a21 - a12) / s;
					x = 0.25 * s;
					y = (a01 + a10) / s;
					z = (a02 + a20) / s;
				} else if (a11 > a22) {
					double s = System.Math.Sqrt(1.0 + a11 - a00 - a22) * 2.0;
					w = (a02 - a20) / s;
					x = (a01 + a10) / s;
					y = 0.25 * s;
					z = (a12 + a21) / s;
				} else {
					double s = System.Math.Sqrt(1.0 + a22 - a00 - a11) * 2.0;
					w = (a10 - a01) / s;
					x = (a02 + a20) / s;
					y = (a12 + a21) / s;
					z = 0.25 * s;
				}
				double n = System.Math.Sqrt(x * x + y * y + z * z + w * w);
				return new DALTETECQuaternion((float)(x / n), (float)(y / n), (float)(z / n), (float)(w / n));
			}
		}

		/// <summary>The transform b followed by a.</summary>
		public static DALTETECMatrix4x4 operator *(DALTETECMatrix4x4 a, DALTETECMatrix4x4 b) {
			DALTETECMatrix4x4 m;
			m.m00 = a.m00 * b.m00 + a.m01 * b.m10 + a.m02 * b.m20 + a.m03 * b.m30;
			m.m01 = a.m00 * b.m01 + a.m01 * b.m11 + a.m02 * b.m21 + a.m03 * b.m31;
			m.m02 = a.m00 * b.m02 + a.m01 * b.m12 + a.m02 * b.m22 + a.m03 * b.m32;
			m.m03 = a.m00 * b.m03 + a.m01 * b.m13 + a.m02 * b.m23 + a.m03 * b.m33;
			m.m10 = a.m10 * b.m00 + a.m11 * b.m10 + a.m12 * b.m20 + a.m13 * b.m30;
			m.m11 = a.m10 * b.m01 + a.m11 * b.m11 + a.m12 * b.m21 + a.m13 * b.m31;
			m.m12 = a.m10 * b.m02 + a.m11 * b.m12 + a.m12 * b.m22 + a.m13 * b.m32;
			m.m13 = a.m10 * b.m03 + a.m11 * b.m13 + a.m12 * b.m23 + a.m13 * b.m33;
			m.m20 = a.m20 * b.m00 + a.m21 * b.m10 + a.m22 * b.m20 + a.m23 * b.m30;
			m.m21 = a.m20 * b.m01 + a.m21 * b.m11 + a.m22 * b.m21 + a.m23 * b.m31;
			m.m22 = a.m20 * b.m02 + a.m21 * b.m12 + a.m22 * b.m22 + a.m23 * b.m32;
			m.m23 = a.m20 * b.m03 + a.m21 * b.m13 + a.m22 * b.m23 + a.m23 * b.m33;
			m.m30 = a.m30 * b.m00 + a.m31 * b.m10 + a.m32 * b.m20 + a.m33 * b.m30;
			m.m31 = a.m30 * b.m01 + a.m31 * b.m11 + a.m32 * b.m21 + a.m33 * b.m31;
			m.m32 = a.m30 * b.m02 + a.m31 * b.m12 + a.m32 * b.m22 + a.m33 * b.m32;
			m.m33 = a.m30 * b.m03 + a.m31 * b.m13 + a.m32 * b.m23 + a.m33 * b.m33;
			return m;
		}

		/// <summary>The point p transformed (translation included; divided by w if the matrix projects).</summary>
		public static DALTETECVector3 operator *(DALTETECMatrix4x4 m, DALTETECVector3 p) {
			float x = m.m00 * p.x + m.m01 * p.y + m.m02 * p.z + m.m03;
			float y = m.m10 * p.x + m.m11 * p.y + m.m12 * p.z + m.m13;
			float z = m.m20 * p.x + m.m21 * p.y + m.m22 * p.z + m.m23;
			float w = m.m30 * p.x + m.m31 * p.y + m.m32 * p.z + m.m33;
			if (w != 1f && w != 0f) {
				x /= w;
				y /= w;
				z /= w;
			}
			return new DALTETECVector3(x, y, z);
		}

		public static implicit operator DALTETECMatrix4x4(UnityEngine.Matrix4x4 u) {
			DALTETECMatrix4x4 m;
			m.m00 = u.m00; m.m01 = u.m01; m.m02 = u.m02; m.m03 = u.m03;
			m.m10 = u.m10; m.m11 = u.m11; m.m12 = u.m12; m.m13 = u.m13;
			m.m20 = u.m20; m.m21 = u.m21; m.m22 = u.m22; m.m23 = u.m23;
			m.m30 = u.m30; m.m31 = u.m31; m.m32 = u.m32; m.m33 = u.m33;
			return m;
		}

		static float Length(float a, float b, float c) {
			return (float)System.Math.Sqrt((double)a * a + (double)b * b + (double)c * c);
		}
	}
}
