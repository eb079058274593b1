/*
 * A singleton registry that maps group keys to lists of InstanceProperty and holds type
 * conversions keyed by type names. Register reflects over an object's public properties. Each
 * property carrying its own SettingAttribute joins every group those attributes name; the rest
 * join the class attribute's group, if the class has one. The GroupIsInstance group is keyed by
 * the object itself, which gives PropertiesForm one tab per object. Unregister invalidates entries
 * so open rows stop reaching the target. Convert returns the ConversionNotFound sentinel when no
 * callback is registered.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Specialized;
using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Navsuite.SingletonManagement;

namespace Torrimex.Toolkit.SettingsPanel
{
    public class SettingsManager
    {
        public static SettingsManager Instance
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _Instance; }
        }
        static SettingsManager _Instance;

        static SettingsManager()
        {
            SingletonRegistry.SetInstantiationState(MethodInfo.GetCurrentMethod().DeclaringType, InstantiationState.IN_PROGRESS);
            _Instance = new SettingsManager();
            SingletonRegistry.SetInstantiationState(MethodInfo.GetCurrentMethod().DeclaringType, InstantiationState.INIT_COMPLETE);
        }
        private SettingsManager()
        {
            _Groups = new HybridDictionary();
            _Conversions = new HybridDictionary();
        }
        public const string GroupIsInstance = "(GroupIsInstance)";
        static object SyncRoot = new object();
        /// <summary>
        /// A unique object compared by reference, so a conversion that returns null is still told
        /// apart from no conversion.
        /// </summary>
        public static object ConversionNotFound = new object();

        HybridDictionary _Conversions;
		HybridDictionary _Groups;

        /// <summary>
        /// Registers all properties of an instance with this settings manager
        /// </summary>
        /// <param name="obj">The object to register</param>
        public void Register(object obj)
        {
			if(_Groups == null)
				return;
			// This finds the object only when it is itself a group key; an object whose properties
			// went only to named groups passes again and has its properties added again.
			if(_Groups.Contains(obj))
				return;
			Type t = obj.GetType();
			// Inherited attributes count, and only the first class-level attribute serves as the
			// default group.
			object []attribs = t.GetCustomAttributes(typeof(SettingAttribute), true);
			if (attribs.Length > 0)
			{
				AddProperties(t, obj, (SettingAttribute)attribs[0]);
				return;
			}
			// With no class attribute, only properties that carry their own SettingAttribute are
			// added.
			AddProperties(t, obj, null);
        }
		private void AddProperties(Type type, object obj, SettingAttribute defaultSetting)
		{
            foreach (PropertyInfo info in type.GetProperties())
            {
                bool atLeastOneSetting = false;
                
                foreach (Attribute a in Attribute.GetCustomAttributes(info, typeof(SettingAttribute)))
                {
                    SettingAttribute setting = (SettingAttribute)a;
                    AddProperty(setting.Group, obj, info);
                    atLeastOneSetting = true;
                }
                
                // If there were no Setting Attributes, then treat the property 
                // as being a candidate for the default Setting Attribute
                if (!atLeastOneSetting && defaultSetting != null)
                    AddProperty(defaultSetting.Group, obj, info);
            }
		}

        private void AddProperty(object key, object obj, PropertyInfo info)
        {
            // Replaces the marker group name with the object, so each instance gets its own group.
            if (GroupIsInstance.Equals(key))
                key = obj;
					
            // A missing key reads as null, which starts a new list.
            ArrayList l = (ArrayList)_Groups[key];
            if (l == null)
            {
                l = new ArrayList();
                _Groups[key] = l;
            }
            l.Add(new InstanceProperty(obj, info));
        }

        /// <summary>
        /// Unregister an instance or a group
        /// </summary>
		public void Unregister(object key)
		{
			if(_Groups == null)
				return;
			// A string key is a group name: its entries are invalidated, but the same instances'
			// entries in other groups stay live.
			if(key is string)
			{
				IList lst = (IList)_Groups[key];
				if(lst == null)
					return;
				foreach(InstanceProperty obj in lst)
					obj.Invalidate();
			}
			else
			{
				foreach(IList lst in _Groups.Values)
				{
					int count = lst.Count;
					// Walks backwards so RemoveAt does not shift entries not yet visited.
					while (count-- > 0)
					{
						InstanceProperty p = (InstanceProperty)lst[count];
						// Matches by reference, so an equal but distinct object is not removed.
						if(p.Target == key)
						{
							lst.RemoveAt(count);
							p.Invalidate();
						}
					}
				}
			}
			// Drops the group name or the object's own instance group; other lists may be left
			// empty.
			_Groups.Remove(key);
		}
		internal object[] GroupKeys
		{
			get 
			{
				// A copy, so callers hold a snapshot that later Register calls do not change.
				object[] keys = new object[_Groups.Keys.Count];
				_Groups.Keys.CopyTo(keys, 0);
				return keys;
			}
		}
		internal InstanceProperty[] PropertyList(object key)
		{
			ArrayList props = (ArrayList)_Groups[key];
			if(props == null)
				return null;
			InstanceProperty[] p = (InstanceProperty[])props.ToArray(typeof(InstanceProperty));
			// Sorts a new array by property name; the stored list keeps its registration order.
			Array.Sort(p, InstanceProperty.Comparer);
			return p;
		}

		public void AddConversion(Type from, Type to, TypeConversion callback)
		{
			try
			{
				// The key joins full type names, e.g. "System.String>System.Drawing.Color"; a
				// later registration for the same pair replaces the earlier one, and errors go to
				// ExceptionManager.Publish instead of being thrown.
				_Conversions[from.FullName + '>' + to.FullName] = callback;
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(ex);
			}
		}
		public object Convert(Type from, Type to, object val)
		{
			TypeConversion callback = (TypeConversion)_Conversions[from.FullName + '>' + to.FullName];
			if(callback == null)
				return ConversionNotFound;
			return callback(val);
		}
    }
}
