/*
 * Checks that a TestSuite subclass has exceptions from its setup and cleanup hooks wrapped in
 * InitializationException and DeinitializationException, that Trace reaches TraceMessage handlers,
 * and that Assert throws AssertionFailedException only when the condition is false.
 */
using System;
using System.Collections.Generic;
using Gartaro.XUnity.UnitTestDevelopmentKit;
using Xunit;

namespace Gartaro.XUnity.Tests
{
	public class KitTests
	{
		private class FailingSuite : TestSuite
		{
			/// <summary>
			/// Traces before throwing, so the trace must arrive even though setup fails.
			/// </summary>
			protected override void InitializeSuite() { Trace("initializing"); throw new ArgumentException("setup"); }
			protected override void DeinitializeSuite() { throw new InvalidOperationException("cleanup"); }
		}

		[Fact]
		public void SuiteWrapsFailuresAssertsAndTraces()
		{
			FailingSuite suite = new FailingSuite();
			List<string> traces = new List<string>();
			suite.TraceMessage += traces.Add;

			InitializationException init = Assert.Throws<InitializationException>(() => suite.Initialize());
			// The wrapper carries the inner exception's message, and the original exception stays
			// available as InnerException.
			Assert.Equal("setup", init.Message);
			Assert.IsType<ArgumentException>(init.InnerException);
			DeinitializationException deinit = Assert.Throws<DeinitializationException>(() => suite.Deinitialize());
			Assert.IsType<InvalidOperationException>(deinit.InnerException);
			// Only the trace from setup arrives; Deinitialize and the asserts raise none.
			Assert.Equal(new[] { "initializing" }, traces);

			// A true condition returns without throwing, and its message is never used.
			suite.Assert(true, "never");
			Assert.Equal("broken", Assert.Throws<AssertionFailedException>(() => suite.Assert(false, "broken")).Message);
		}
	}
}
