using System;

/*
 * Marks a public method of a test suite as
 * a test case, with the test's name and the
 * name of its developer.
 */

namespace Gartaro.XUnity.UnitTestDevelopmentKit
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class TestAttribute : Attribute
    {
        private string m_TestName;
        private string m_DeveloperName;

        public TestAttribute(string testName, string developerName)
        {
            m_TestName = testName;
            m_DeveloperName = developerName;
        }

        public string TestName { get { return m_TestName; } }
        public string DeveloperName { get { return m_DeveloperName; } }
    }
}
