/// <summary>
/// The program: does the part of the Unity player and the scene files.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		return 0;
	}
}
