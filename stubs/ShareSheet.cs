// Stand-in for the phone's share sheet (not the phone's): it prints what it is handed.
using System;

namespace NativeSharing
{
	public static class ShareSheet
	{
		public static void Share(string filePath, string text) => Console.WriteLine("[share] " + filePath + " \"" + text + "\"");
	}
}
