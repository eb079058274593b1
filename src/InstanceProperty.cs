/*
 * Pairs one object with one reflected property of it, so the settings panel can read, write and
 * name that property on that instance. Invalidate drops both references, after which CanRead and
 * CanWrite report false because they check for a cleared property before asking reflection.
 */
using System;

using System.Reflection;
using System.Collections;

namespace Torrimex.Toolkit.SettingsPanel
{
	public class InstanceProperty
	{
		object _Target;
		PropertyInfo _Property;

		public InstanceProperty(object target, PropertyInfo property)
		{
			_Target = target;
			_Property = property;
		}
		internal void Invalidate()
		{
			_Target = null;
			_Property = null;
		}
		internal object Target
		{ get { return _Target; } }
		internal string Name
		{ get { return _Property.Name; } }
		internal Type PropertyType
		{ get { return _Property.PropertyType; } }

		internal object GetValue()
		{
			if(_Property.CanRead)
				return _Property.GetValue(_Target, null);
			return null;
		}
		internal void SetValue(object val)
		{
			if(_Property.CanWrite)
                _Property.SetValue(_Target, val, null);
		}
		class InstancePropertyComparer : IComparer
		{
			public int Compare(Object obj1, Object obj2)
			{
				InstanceProperty left = (InstanceProperty)obj1;
				InstanceProperty right = (InstanceProperty)obj2;
				// Culture-sensitive name order, which PropertyList uses to list each group's rows
				// alphabetically.
				return String.Compare(left._Property.Name, right._Property.Name);
			}
		}

		internal bool CanRead
		{
			get { return _Property != null && _Property.CanRead; }
		}
		internal bool CanWrite
		{
			get { return _Property != null && _Property.CanWrite; }
		}
		internal static IComparer Comparer
		{
			// Hands out a new comparer on each call.
			get { return new InstancePropertyComparer(); }
		}
	}
}
