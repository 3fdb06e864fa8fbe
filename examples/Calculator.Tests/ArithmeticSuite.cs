using Gartaro.XUnity.UnitTestDevelopmentKit;

namespace Calculator.Tests
{
	/// <summary>
	/// A test that passes with a trace, one that fails an Assert and one that throws.
	/// </summary>
	public class ArithmeticSuite : TestSuite
	{
		private Arithmetic _arithmetic;

		protected override void InitializeSuite()
		{
			_arithmetic = new Arithmetic();
		}

		[Test("Adds two numbers", "Ann Smith")]
		public void TestAdd()
		{
			Trace("adding 2 and 3");
			Assert(5 == _arithmetic.Add(2, 3), "2 + 3 is not 5");
		}

		[Test("Adds a negative number", "Ann Smith")]
		public void TestAddNegative()
		{
			Assert(-1 == _arithmetic.Add(2, 3), "2 + 3 is not -1");
		}

		[Test("Divides by zero", "Bob Jones")]
		public void TestDivideByZero()
		{
			_arithmetic.Divide(1, 0);
		}
	}

	/// <summary>
	/// A passing test and one that cannot be invoked.
	/// </summary>
	public class DivisionSuite : TestSuite
	{
		[Test("Divides evenly", "Bob Jones")]
		public void TestDivide()
		{
			Assert(2 == new Arithmetic().Divide(6, 3), "6 / 3 is not 2");
		}

		[Test("Takes an argument", "Bob Jones")]
		public void TestWithArgument(int value)
		{
		}
	}

	/// <summary>
	/// A suite whose set-up fails, so none of its tests run.
	/// </summary>
	public class BrokenSetupSuite : TestSuite
	{
		protected override void InitializeSuite()
		{
			throw new System.InvalidOperationException("no database");
		}

		[Test("Never runs", "Ann Smith")]
		public void TestNeverRuns()
		{
		}
	}
}
