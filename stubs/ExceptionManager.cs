// Stand-in for the maker's exception management library, which no registry serves:
// only the member this library calls. Publish writes the exception to standard error.
using System;

namespace Torrimex.Toolkit.ExceptionManagement
{
	public static class ExceptionManager
	{
		public static void Publish(Exception ex)
		{
			Console.Error.WriteLine(ex);
		}
	}
}
