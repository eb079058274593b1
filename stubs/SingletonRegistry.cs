// Stand-in for the maker's singleton management library, which no registry serves:
// only the members this library calls. SetInstantiationState records the state for the type.
using System;
using System.Collections.Generic;

namespace Torrimex.Navsuite.SingletonManagement
{
	public enum InstantiationState
	{
		IN_PROGRESS,
		INIT_COMPLETE
	}

	public static class SingletonRegistry
	{
		static readonly Dictionary<Type, InstantiationState> _States = new Dictionary<Type, InstantiationState>();

		public static void SetInstantiationState(Type type, InstantiationState state)
		{
			lock(_States)
				_States[type] = state;
		}
	}
}
