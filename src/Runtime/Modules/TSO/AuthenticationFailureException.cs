/*
 * Exception that carries only a caller-supplied message; it is marked serializable.
 */
using System;

namespace CyriMex.Runtime.Modules.TSO
{
	[Serializable]
	public class AuthenticationFailureException : Exception
	{
		public AuthenticationFailureException(string message) : base(message)
		{
		}
	}
}
