namespace Calculator
{
	/// <summary>
	/// The code under test of the example: a library without tests.
	/// </summary>
	public class Arithmetic
	{
		public int Add(int a, int b)
		{
			return a + b;
		}

		public int Divide(int a, int b)
		{
			return a / b;
		}
	}
}
