// Stand-in for Unity's engine (UnityEngine): colliders, raycasts and the character controller.
using System;
using System.Collections.Generic;

namespace UnityEngine {

	/// <summary>A ray; the direction is normalized.</summary>
	public struct Ray {
		Vector3 originValue;
		Vector3 directionValue;

		public Ray(Vector3 origin, Vector3 direction) {
			originValue = origin;
			directionValue = direction.normalized;
		}

		public Vector3 origin { get { return originValue; } set { originValue = value; } }
		public Vector3 direction { get { return directionValue; } set { directionValue = value.normalized; } }
		public Vector3 GetPoint(float distance) { return originValue + directionValue * distance; }

		public override string ToString() { return "Origin: " + originValue + ", Dir: " + directionValue; }
	}

	/// <summary>What a raycast hit.</summary>
	public struct RaycastHit {
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	/// <summary>Raycasts against the enabled colliders of active objects (triggers too, as in Unity 3.5/4).</summary>
	public static class Physics {
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity); }

		/// <summary>The nearest hit within distance; a collider the ray starts inside is not hit.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) {
			hitInfo = new RaycastHit();
			Collider best = null;
			float bestDistance = distance;
			Vector3 bestNormal = Vector3.zero;
			// Every usable collider is tested because this stub has no layers, unlike Unity, whose
			// default raycast mask skips objects on the Ignore Raycast layer.
			foreach (Collider c in Runtime.colliders) {
				if (!c.Usable)
					continue;
				float t;
				Vector3 n;
				if (Geometry.RayHit(c.WorldShape(), ray.origin, ray.direction, out t, out n) && t <= bestDistance) {
					best = c;
					bestDistance = t;
					bestNormal = n;
				}
			}
			if (best == null)
				return false;
			hitInfo.collider = best;
			hitInfo.distance = bestDistance;
			hitInfo.point = ray.GetPoint(bestDistance);
			hitInfo.normal = bestNormal;
			return true;
		}
	}

	/// <summary>Base of the colliders. A trigger only reports CharacterControllers entering it.</summary>
	public class Collider : Component {
		bool enabledValue = true;

		public bool enabled { get { return enabledValue; } set { enabledValue = value; } }
		public bool isTrigger { get; set; }

		internal bool Usable { get { return !destroyed && enabledValue && !owner.isPrefab && owner.activeInHierarchy; } }

		/// <summary>The collider in world space.</summary>
		internal virtual Geometry.Shape WorldShape() { return Geometry.Shape.Capsule(transform.position, transform.position, 0f); }
	}

	/// <summary>A box, axis-aligned in its object's local frame.</summary>
	public class BoxCollider : Collider {
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Geometry.Shape WorldShape() {
			Transform t = transform;
			Vector3 s = Geometry.Abs(t.lossyScale);
			return Geometry.Shape.Box(t.TransformPoint(center), t.rotation, new Vector3(size.x * s.x, size.y * s.y, size.z * s.z) * 0.5f);
		}
	}

	/// <summary>A sphere.</summary>
	public class SphereCollider : Collider {
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override Geometry.Shape WorldShape() {
			Vector3 s = Geometry.Abs(transform.lossyScale);
			Vector3 c = transform.TransformPoint(center);
			return Geometry.Shape.Capsule(c, c, radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)));
		}
	}

	/// <summary>A capsule along the local X (0), Y (1) or Z (2) axis.</summary>
	public class CapsuleCollider : Collider {
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;

		internal override Geometry.Shape WorldShape() {
			Transform t = transform;
			Vector3 s = Geometry.Abs(t.lossyScale);
			Vector3 axis = direction == 0 ? Vector3.right : (direction == 2 ? Vector3.forward : Vector3.up);
			float axisScale = s[direction], radiusScale = Mathf.Max(s[(direction + 1) % 3], s[(direction + 2) % 3]);
			return Geometry.Shape.Along(t.TransformPoint(center), t.rotation * axis, height * axisScale, radius * radiusScale);
		}
	}

	/// <summary>The sides of a controller that touched something in the last move.</summary>
	[Flags]
	public enum CollisionFlags {
		None = 0,
		Sides = 1,
		Above = 2,
		Below = 4
	}

	/// <summary>What a character controller ran into (sent with OnControllerColliderHit).</summary>
	public class ControllerColliderHit {
		public CharacterController controller { get; internal set; }
		public Collider collider { get; internal set; }
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public Vector3 moveDirection { get; internal set; }
		public float moveLength { get; internal set; }
	}

	/// <summary>An upright capsule moved by Move/SimpleMove. Solid colliders stop it (it slides along them) and get
	/// OnControllerColliderHit; triggers it newly overlaps get OnTriggerEnter on both sides. The ground is the plane
	/// y = 0 under the capsule's bottom (position.y + center.y - height / 2). Colliders of its own hierarchy are ignored.</summary>
	public class CharacterController : Collider {
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;

		/// <summary>
		/// Unity exposes this as the public isGrounded property of CharacterController; in this
		/// stub it stays private and is only seen through the return value of SimpleMove.
		/// </summary>
		bool grounded;
		float fallSpeed;
		[NonSerialized] HashSet<Collider> inside = new HashSet<Collider>();
		[NonSerialized] List<Collider> overlapping = new List<Collider>();

		internal override Geometry.Shape WorldShape() { return ShapeAt(transform.position); }

		Geometry.Shape ShapeAt(Vector3 position) {
			Transform t = transform;
			Vector3 s = Geometry.Abs(t.lossyScale);
			Vector3 c = position + t.rotation * Vector3.Scale(center, t.lossyScale);
			return Geometry.Shape.Along(c, Vector3.up, height * s.y, radius * Mathf.Max(s.x, s.z));
		}

		float BottomAt(Vector3 position) {
			Geometry.Shape shape = ShapeAt(position);
			return Mathf.Min(shape.a.y, shape.b.y) - shape.radius;
		}

		bool Mine(Collider c) {
			for (Transform t = c.transform; t != null; t = t.parentTransform)
				if (t == transform)
					return true;
			return false;
		}

		/// <summary>Moves by the given motion (units, not per second).</summary>
		public CollisionFlags Move(Vector3 motion) {
			Vector3 start = transform.position;
			Vector3 pos = start;
			CollisionFlags flags = CollisionFlags.None;
			List<Collider> solids = new List<Collider>();
			Geometry.Shape here = ShapeAt(start);
			foreach (Collider c in Runtime.colliders)
				if (c != this && !c.isTrigger && c.Usable && !Mine(c) && !Geometry.Overlaps(here, c.WorldShape()))
					solids.Add(c);
			List<ControllerColliderHit> hits = null;
			Vector3 remaining = motion;
			// The slide passes apply no step offset, slope limit or skin width, all of which
			// Unity's controller uses; a blocker is only slid along, so a low step or a steep
			// slope stops or deflects the capsule the same way a wall does.
			for (int pass = 0; pass < 3 && remaining.sqrMagnitude > 1e-12f; pass++) {
				Collider blocker = null;
				float fraction = 1f;
				foreach (Collider c in solids) {
					Geometry.Shape other = c.WorldShape();
					if (!Geometry.Overlaps(ShapeAt(pos + remaining), other))
						continue;
					float lo = 0f, hi = 1f;
					for (int i = 0; i < 12; i++) {
						float mid = (lo + hi) * 0.5f;
						if (Geometry.Overlaps(ShapeAt(pos + remaining * mid), other))
							hi = mid;
						else
							lo = mid;
					}
					if (lo < fraction) {
						fraction = lo;
						blocker = c;
					}
				}
				pos += remaining * fraction;
				if (blocker == null)
					break;
				Geometry.Shape me = ShapeAt(pos);
				Vector3 middle = (me.a + me.b) * 0.5f;
				Vector3 point = Geometry.ClosestPoint(blocker.WorldShape(), middle);
				Vector3 normal = (Geometry.ClosestOnSegment(me.a, me.b, point) - point).normalized;
				if (normal == Vector3.zero)
					normal = -remaining.normalized;
				flags |= normal.y > 0.7f ? CollisionFlags.Below : (normal.y < -0.7f ? CollisionFlags.Above : CollisionFlags.Sides);
				if (hits == null)
					hits = new List<ControllerColliderHit>();
				hits.Add(new ControllerColliderHit { controller = this, collider = blocker, point = point, normal = normal, moveDirection = motion.normalized, moveLength = motion.magnitude });
				Vector3 rest = remaining * (1f - fraction);
				remaining = rest - normal * Vector3.Dot(rest, normal);
				solids.Remove(blocker);
			}
			float bottom = BottomAt(pos);
			if (bottom < 0f) {
				pos.y -= bottom;
				flags |= CollisionFlags.Below;
			}
			grounded = (flags & CollisionFlags.Below) != 0 || bottom <= 1e-3f;
			transform.position = pos;
			if (hits != null)
				foreach (ControllerColliderHit hit in hits)
					if (!owner.destroyed)
						Runtime.SendMessage(owner, "OnControllerColliderHit", true, hit, SendMessageOptions.DontRequireReceiver);
			UpdateTriggers();
			return flags;
		}

		/// <summary>Moves by speed (units per second) times Time.deltaTime, ignoring speed.y; gravity pulls it to the ground.</summary>
		public bool SimpleMove(Vector3 speed) {
			float dt = Time.deltaTime;
			fallSpeed = grounded ? 0f : fallSpeed + 9.81f * dt;
			Move(new Vector3(speed.x * dt, -fallSpeed * dt, speed.z * dt));
			if (grounded)
				fallSpeed = 0f;
			return grounded;
		}

		/// <summary>
		/// Triggers are checked only after this controller's own Move, unlike Unity, where the
		/// physics step also finds contacts when the trigger moves or the controller stands still.
		/// </summary>
		void UpdateTriggers() {
			Geometry.Shape me = WorldShape();
			overlapping.Clear();
			foreach (Collider c in Runtime.colliders)
				if (c != this && c.isTrigger && c.Usable && !Mine(c) && Geometry.Overlaps(me, c.WorldShape()))
					overlapping.Add(c);
			List<Collider> entered = null;
			foreach (Collider c in overlapping)
				if (!inside.Contains(c)) {
					if (entered == null)
						entered = new List<Collider>();
					entered.Add(c);
				}
			// A trigger the capsule has left is only dropped from the set: no OnTriggerExit or
			// OnTriggerStay is ever sent, unlike Unity, which sends both.
			inside.Clear();
			inside.UnionWith(overlapping);
			if (entered == null)
				return;
			foreach (Collider trigger in entered) {
				if (!trigger.Usable || destroyed)
					continue;
				Runtime.SendMessage(trigger.owner, "OnTriggerEnter", true, this, SendMessageOptions.DontRequireReceiver);
				if (!owner.destroyed)
					Runtime.SendMessage(owner, "OnTriggerEnter", true, trigger, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>World-space shapes: boxes, and capsules (a sphere is a capsule of length 0).</summary>
	internal static class Geometry {
		/// <summary>A box (center, rotation, half extents) or a capsule (segment a-b, radius).</summary>
		internal struct Shape {
			public bool isBox;
			public Vector3 center;
			public Quaternion rotation;
			public Vector3 half;
			public Vector3 a, b;
			public float radius;

			public static Shape Box(Vector3 center, Quaternion rotation, Vector3 half) {
				return new Shape { isBox = true, center = center, rotation = rotation, half = half };
			}
			public static Shape Capsule(Vector3 a, Vector3 b, float radius) {
				return new Shape { a = a, b = b, radius = radius, center = (a + b) * 0.5f };
			}
			/// <summary>A capsule of total length height along axis (a sphere when height &lt;= 2 radius).</summary>
			public static Shape Along(Vector3 center, Vector3 axis, float height, float radius) {
				float half = Mathf.Max(0f, height * 0.5f - radius);
				return Capsule(center - axis * half, center + axis * half, radius);
			}
		}

		internal static Vector3 Abs(Vector3 v) { return new Vector3(System.Math.Abs(v.x), System.Math.Abs(v.y), System.Math.Abs(v.z)); }

		internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p) {
			Vector3 ab = b - a;
			float len = Vector3.Dot(ab, ab);
			if (len < 1e-12f)
				return a;
			return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
		}

		static Vector3 ClosestOnBox(Shape box, Vector3 p) {
			Quaternion inv = Quaternion.Inverse(box.rotation);
			Vector3 l = inv * (p - box.center);
			l = new Vector3(Mathf.Clamp(l.x, -box.half.x, box.half.x), Mathf.Clamp(l.y, -box.half.y, box.half.y), Mathf.Clamp(l.z, -box.half.z, box.half.z));
			return box.center + box.rotation * l;
		}

		/// <summary>The point of the shape nearest to p (p itself when inside a box).</summary>
		internal static Vector3 ClosestPoint(Shape s, Vector3 p) {
			if (s.isBox)
				return ClosestOnBox(s, p);
			Vector3 q = ClosestOnSegment(s.a, s.b, p);
			Vector3 d = p - q;
			return d.sqrMagnitude < 1e-12f ? q + Vector3.up * s.radius : q + d.normalized * Mathf.Min(s.radius, d.magnitude);
		}

		static float SegmentSegmentDistance(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2) {
			Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
			float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
			float s, t;
			if (a <= 1e-12f && e <= 1e-12f)
				return r.magnitude;
			if (a <= 1e-12f) {
				s = 0f;
				t = Mathf.Clamp01(f / e);
			} else {
				float c = Vector3.Dot(d1, r);
				if (e <= 1e-12f) {
					t = 0f;
					s = Mathf.Clamp01(-c / a);
				} else {
					float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
					s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
					t = (b * s + f) / e;
					if (t < 0f) {
						t = 0f;
						s = Mathf.Clamp01(-c / a);
					} else if (t > 1f) {
						t = 1f;
						s = Mathf.Clamp01((b - c) / a);
					}
				}
			}
			return ((p1 + d1 * s) - (p2 + d2 * t)).magnitude;
		}

		/// <summary>Distance from the segment to the box: the distance along the segment is convex, so a golden-section search finds it.</summary>
		static float SegmentBoxDistance(Vector3 a, Vector3 b, Shape box) {
			if ((a - b).sqrMagnitude < 1e-12f)
				return (ClosestOnBox(box, a) - a).magnitude;
			const float g = 0.618034f;
			float lo = 0f, hi = 1f;
			float x1 = hi - g * (hi - lo), x2 = lo + g * (hi - lo);
			float f1 = BoxDistance(box, a, b, x1), f2 = BoxDistance(box, a, b, x2);
			for (int i = 0; i < 24; i++) {
				if (f1 < f2) {
					hi = x2; x2 = x1; f2 = f1;
					x1 = hi - g * (hi - lo);
					f1 = BoxDistance(box, a, b, x1);
				} else {
					lo = x1; x1 = x2; f1 = f2;
					x2 = lo + g * (hi - lo);
					f2 = BoxDistance(box, a, b, x2);
				}
			}
			return Mathf.Min(Mathf.Min(f1, f2), Mathf.Min(BoxDistance(box, a, b, 0f), BoxDistance(box, a, b, 1f)));
		}

		static float BoxDistance(Shape box, Vector3 a, Vector3 b, float t) {
			Vector3 p = a + (b - a) * t;
			return (ClosestOnBox(box, p) - p).magnitude;
		}

		/// <summary>Whether the capsule touches the other shape.</summary>
		internal static bool Overlaps(Shape capsule, Shape other) {
			float reach = capsule.radius + (other.isBox ? other.half.magnitude : other.radius + (other.b - other.a).magnitude * 0.5f)
				+ (capsule.b - capsule.a).magnitude * 0.5f;
			if ((capsule.center - other.center).sqrMagnitude > reach * reach)
				return false;
			if (other.isBox)
				return SegmentBoxDistance(capsule.a, capsule.b, other) < capsule.radius;
			return SegmentSegmentDistance(capsule.a, capsule.b, other.a, other.b) < capsule.radius + other.radius;
		}

		/// <summary>The distance along the ray (direction normalized) to where it enters the shape.</summary>
		internal static bool RayHit(Shape s, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal) {
			distance = 0f;
			normal = Vector3.zero;
			if (s.isBox) {
				Quaternion inv = Quaternion.Inverse(s.rotation);
				Vector3 o = inv * (origin - s.center), d = inv * dir;
				float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
				int axis = -1;
				for (int i = 0; i < 3; i++) {
					if (System.Math.Abs(d[i]) < 1e-12f) {
						if (o[i] < -s.half[i] || o[i] > s.half[i])
							return false;
						continue;
					}
					float t1 = (-s.half[i] - o[i]) / d[i], t2 = (s.half[i] - o[i]) / d[i];
					if (t1 > t2) {
						float tmp = t1; t1 = t2; t2 = tmp;
					}
					if (t1 > tmin) {
						tmin = t1;
						axis = i;
					}
					tmax = System.Math.Min(tmax, t2);
				}
				if (tmin > tmax || tmin < 0f || axis < 0)
					return false;
				Vector3 n = Vector3.zero;
				n[axis] = d[axis] > 0f ? -1f : 1f;
				distance = tmin;
				normal = s.rotation * n;
				return true;
			}
			if ((ClosestOnSegment(s.a, s.b, origin) - origin).sqrMagnitude < s.radius * s.radius)
				return false;
			bool found = false;
			float best = float.PositiveInfinity;
			float ts;
			if (RaySphere(origin, dir, s.a, s.radius, out ts) && ts < best) {
				best = ts;
				found = true;
			}
			if (RaySphere(origin, dir, s.b, s.radius, out ts) && ts < best) {
				best = ts;
				found = true;
			}
			Vector3 ab = s.b - s.a;
			float len = ab.magnitude;
			if (len > 1e-6f) {
				Vector3 u = ab / len, oc = origin - s.a;
				Vector3 dp = dir - u * Vector3.Dot(dir, u), op = oc - u * Vector3.Dot(oc, u);
				float A = Vector3.Dot(dp, dp), B = 2f * Vector3.Dot(dp, op), C = Vector3.Dot(op, op) - s.radius * s.radius;
				float disc = B * B - 4f * A * C;
				if (A > 1e-12f && disc >= 0f) {
					float t = (-B - (float)System.Math.Sqrt(disc)) / (2f * A);
					float along = Vector3.Dot(oc + dir * t, u);
					if (t >= 0f && along >= 0f && along <= len && t < best) {
						best = t;
						found = true;
					}
				}
			}
			if (!found)
				return false;
			distance = best;
			Vector3 p = origin + dir * best;
			normal = (p - ClosestOnSegment(s.a, s.b, p)).normalized;
			return true;
		}

		static bool RaySphere(Vector3 origin, Vector3 dir, Vector3 center, float radius, out float t) {
			Vector3 oc = origin - center;
			float b = Vector3.Dot(oc, dir), c = Vector3.Dot(oc, oc) - radius * radius;
			float disc = b * b - c;
			t = 0f;
			if (disc < 0f)
				return false;
			t = -b - (float)System.Math.Sqrt(disc);
			return t >= 0f;
		}
	}
}
