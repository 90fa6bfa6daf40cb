namespace DALTETEC.Core
{
	/// <summary>
	/// Precondition and singleton checks. A failed check throws, so a broken assumption stops
	/// the caller at once instead of going on with bad state.
	/// </summary>
	public static class Asserts
	{
		public static void Assert(bool condition) {
			if (!condition) {
				throw new System.InvalidOperationException("Assertion failed");
			}
		}
	}
}
