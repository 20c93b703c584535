/*
 * Static registry holding one instance per type; a type must be registered before it is resolved.
 */
using System;
using System.Collections.Generic;

namespace CyriMex.Runtime.Modules.TSO.Services
{
	internal static class ServiceLocator
	{
		private static readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();

		public static void Register<T>(T instance)
		{
			// Dictionary.Add throws if T is already registered.
			Services.Add(typeof(T), instance);
		}

		public static T Resolve<T>()
		{
			// Looks up by the generic argument, not the runtime type; throws KeyNotFoundException
			// if T was never registered.
			return (T)Services[typeof(T)];
		}
	}
}
