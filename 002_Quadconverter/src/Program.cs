/*
 * Reads the command line, then runs the XML check, the load and the validation in that order,
 * stopping at the first failure. The exit code is 0 only when Validate returns true, and 1
 * otherwise.
 */
using System;
using System.IO;

namespace Quadconverter
{
	internal static class Program
	{
		/// <summary>
		/// Password policy failures are logged at Info level and do not fail validation.
		/// </summary>
		internal static bool IgnorePasswordPolicy { get; private set; }

		/// <summary>
		/// Folder of the plug-in instance files, "Parent_ID.xml".
		/// </summary>
		internal static string PluginInstancePath { get; private set; }

		internal static int Main(string[] args)
		{
			string filename = null;
			// Reset on each call because the properties are static and tests call Main many times
			// in one process.
			IgnorePasswordPolicy = false;
			PluginInstancePath = null;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--ignore-password-policy")
				{
					IgnorePasswordPolicy = true;
				}
				else if (args[i] == "--plugins" && i + 1 < args.Length)
				{
					PluginInstancePath = args[++i];
				}
				else
				{
					// Any other argument becomes the project file; if several are given, the last
					// one is used.
					filename = args[i];
				}
			}
			if (filename == null)
			{
				Console.WriteLine("Usage: Quadconverter <project.xml> [--plugins DIR] [--ignore-password-policy]");
				return 1;
			}
			// Without --plugins, the project file's own folder is used; a bare "project.xml"
			// resolves to the current directory.
			PluginInstancePath = PluginInstancePath ?? Path.GetDirectoryName(Path.GetFullPath(filename));

			if (!Validator.ValidateXML(filename))
			{
				return 1;
			}
			try
			{
				ProjectFile.Load(filename);
			}
			catch (Exception e)
			{
				Logger.LogError("Projektdatei '" + filename + "' ist ungültig (" + e.Message + ")", Logger.ErrorType.Fatal, "kfxmlval", Logger.ItemType.None, 0);
				return 1;
			}
			return Validator.Validate() ? 0 : 1;
		}
	}
}
