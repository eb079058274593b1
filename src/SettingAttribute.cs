/*
 * Marks classes or properties as settings under a group name; the parameterless form groups by
 * instance, and repeating it puts a property in several groups.
 */
using System;

namespace Torrimex.Toolkit.SettingsPanel
{
	[AttributeUsage(AttributeTargets.Property|AttributeTargets.Class, AllowMultiple=true)]
	public class SettingAttribute : Attribute
	{
		string _Group;

		public SettingAttribute() : this(SettingsManager.GroupIsInstance)
		{}
		public SettingAttribute(string group)
		{
			_Group = group;
		}
		internal string Group
		{	get { return _Group; }
			set { _Group = value;}
		}
	}
}
