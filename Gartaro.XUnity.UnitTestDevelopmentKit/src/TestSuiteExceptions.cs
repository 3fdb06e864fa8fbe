using System;
using System.Runtime.Serialization;

/*
 * Exceptions raised by a test suite. They
 * cross from the sandbox domain of the
 * tests into the IDE's, so they are
 * serializable.
 */

namespace Gartaro.XUnity.UnitTestDevelopmentKit
{
    /*
     * Delegate of the suite's trace messages.
     */
    public delegate void TraceDelegate(string message);

    /*
     * Raised by Initialize when InitializeSuite
     * fails; the failure is the inner exception.
     */
    [Serializable]
    public class InitializationException : Exception
    {
        public InitializationException(string message, Exception innerException) : base(message, innerException) { }
        protected InitializationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /*
     * Raised by Deinitialize when DeinitializeSuite
     * fails; the failure is the inner exception.
     */
    [Serializable]
    public class DeinitializationException : Exception
    {
        public DeinitializationException(string message, Exception innerException) : base(message, innerException) { }
        protected DeinitializationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /*
     * Raised by Assert: the test failed.
     */
    [Serializable]
    public class AssertionFailedException : Exception
    {
        public AssertionFailedException(string message) : base(message) { }
        protected AssertionFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
