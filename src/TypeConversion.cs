/*
 * Signature of a registered conversion callback: takes one value and returns the converted value.
 */
namespace Torrimex.Toolkit.SettingsPanel
{
	public delegate object TypeConversion(object obj);
}
