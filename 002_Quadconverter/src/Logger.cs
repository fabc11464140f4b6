/*
 * Formats validation findings as single console lines whose leading words are the level, code,
 * item kind and ID.
 */
using System;

namespace Quadconverter
{
	/// <summary>
	/// Writes the validation log to standard output, one line an entry.
	/// </summary>
	internal static class Logger
	{
		internal enum ErrorType
		{
			Fatal,
			Warning,
			Info
		}

		internal enum ItemType
		{
			None,
			Localization,
			User,
			Usergroup,
			Floor,
			Room,
			Device,
			Function,
			Menu,
			Plugin,
			MyTouchButton,
			Browser
		}

		internal static void LogInfo(string msg)
		{
			Console.WriteLine(msg);
		}

		internal static void LogError(string msg, ErrorType errorType, string code, ItemType itemType, long id, string detail = null)
		{
			// For example, Fatal, kfxmlval, None and 0 give "Fatal kfxmlval None 0: message"; "
			// [detail]" is appended only when a detail is passed.
			Console.WriteLine(errorType + " " + code + " " + itemType + " " + id + ": " + msg + (detail == null ? "" : " [" + detail + "]"));
		}
	}
}
