using System;
using System.Runtime.Serialization;

namespace Gartaro.XUnity.Runtime
{
	/// <summary>
	/// Raised when the evaluation version's limitation is met.
	/// </summary>
	[Serializable]
	public class EvaluationVersionException : Exception
	{
		public EvaluationVersionException(string message) : base(message)
		{
		}

		protected EvaluationVersionException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
