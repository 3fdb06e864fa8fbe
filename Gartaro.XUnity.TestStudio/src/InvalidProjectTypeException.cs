/*
 * Declares an exception type whose public constructor sets no message.
 */
namespace Gartaro.XUnity.TestStudio {
	using System;
	using System.Runtime.Serialization;

    public class InvalidProjectTypeException : Exception {
        public InvalidProjectTypeException() {
        }

		/// <summary>
		/// Restores state from serialized data, entirely through the base constructor.
		/// </summary>
		protected InvalidProjectTypeException(SerializationInfo info, StreamingContext ctx) : base(info, ctx) {
		}
    }

}
