/*
 * Declares an empty class whose only member is a parameterless constructor that does nothing.
 */
namespace DALTETEC.Core
{
	public class AS3Utils
	{
		public AS3Utils()
		{
		}
	}
}
