using System;
using System.Collections.Generic;

namespace SYNEMEX.Library.Domain
{
	/// <summary>
	/// The inversion of control container: the start registers an implementation for each contract, and callers resolve them.
	/// </summary>
	public static class IoC
	{
		private static readonly Dictionary<Type, Func<object>> Registrations = new Dictionary<Type, Func<object>>();

		/// <summary>
		/// Registers TImplementation as the implementation of TContract; each resolve gets a new instance.
		/// </summary>
		public static void Register<TContract, TImplementation>() where TImplementation : TContract, new()
		{
			lock( Registrations ) Registrations[typeof( TContract )] = () => new TImplementation();
		}

		/// <summary>
		/// Resolves the registered implementation of T.
		/// </summary>
		public static T Resolve<T>()
		{
			Func<object> create;
			lock( Registrations )
			{
				if( !Registrations.TryGetValue( typeof( T ), out create ) ) throw new InvalidOperationException( "Nothing is registered for " + typeof( T ).FullName );
			}
			return (T)create();
		}
	}
}
