using System;
using System.Runtime.CompilerServices;

/*
 * Test Suite: a class deriving this will
 * allow testing a particular Tower Wars
 * behaviour.
 * 
 * This class provides the basis of a test
 * suite.
 */

namespace Gartaro.XUnity.UnitTestDevelopmentKit
{
    [CLSCompliant(true)]
    public abstract class TestSuite
    {
        /*
         * The suite can present its progression
         * to the UI, so that the user can know
         * what happening.
         * 
         * Here is the associated delegate.
         */
        private TraceDelegate m_TraceDelegate;
        public event TraceDelegate TraceMessage
        {
            // Synchronized locks on this instance while combining the delegate, so subscribers
            // added or removed concurrently are not lost.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_TraceDelegate += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_TraceDelegate -= value; }
        }

        /*
         * Tests can be performed on the
         * suite itself, by implementing
         * these virtual methods.
         * 
         * They are only automatically called
         * at the very beginning and at the
         * very end of the test procedure for
         * that suite.
         */
        public void Initialize() 
        {
            // Any exception from the override is rewrapped with the same message, keeping the
            // original as the inner exception so callers can tell setup failures apart.
            try { InitializeSuite(); }
            catch (Exception ex) { throw new InitializationException(ex.Message, ex); }
        }
        public void Deinitialize()
        {
            try { DeinitializeSuite(); }
            catch (Exception ex) { throw new DeinitializationException(ex.Message, ex); }
        }

        /// <remarks>These are the virtual methods to overload in the derived classes.</remarks>
        protected virtual void InitializeSuite() { }
        /// <summary>
        /// Both defaults do nothing, so suites without setup or cleanup need not override them.
        /// </summary>
        protected virtual void DeinitializeSuite() { }

        /*
         * The Test Suite should *contain* its
         * test cases, and not be confused with
         * the actual functional tests themselves. 
         */

        /*
         * This method will be used to test
         * functional tests.
         */
        public void Assert(bool condition, string errorMessage)
        {
            if (false == condition) throw new AssertionFailedException(errorMessage);
        }

        /*
         * Tracing method.
         */
        protected void Trace(string message)
        {
            // With no subscribers, tracing is silently skipped. The field is read once, so a
            // subscriber leaving on another thread cannot make it null in between.
            TraceDelegate trace = m_TraceDelegate;
            if (null != trace) trace(message);
        }
    }
}
