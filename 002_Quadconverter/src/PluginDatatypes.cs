using System.Collections.Generic;

namespace Quadconverter.Datatypes.PluginDatatypes
{
	internal class Plugin
	{
		/// <summary>
		/// Such as "0-9"; the Parent of each of its instances.
		/// </summary>
		public string ID { get; set; }
		/// <summary>
		/// Instances allowed per user group.
		/// </summary>
		public int InstanceCount { get; set; }
	}

	internal class PluginInstance
	{
		public long ID { get; set; }
		public string Parent { get; set; }
		public Plugin ParentPlugin { get; set; }
		/// <summary>
		/// Bit j-1 is set for user group j.
		/// </summary>
		public long UserGroups { get; set; }
	}

	internal static class Plugins
	{
		public static readonly List<Plugin> ProjectPlugins = new List<Plugin>();
		public static readonly List<PluginInstance> Instances = new List<PluginInstance>();
	}

	internal class MyTouchButton
	{
		public long ID { get; set; }
		public string Icon { get; set; }
		/// <summary>
		/// A Common.Menu.UrlModeType.
		/// </summary>
		public int UrlMode { get; set; }
		public string Url0 { get; set; }

		public override string ToString() => ID.ToString();
	}

	internal class MyTouch
	{
		public static readonly List<MyTouch> Instances = new List<MyTouch>();

		public List<MyTouchButton> Buttons { get; } = new List<MyTouchButton>();
	}

	internal class Browser
	{
		public long ID { get; set; }
		public bool UseIE { get; set; }
		/// <summary>
		/// A Common.Menu.UrlModeType.
		/// </summary>
		public int UrlMode { get; set; }
		public string Url0 { get; set; }
	}

	internal static class Browsers
	{
		public static readonly List<Browser> Instances = new List<Browser>();
	}
}
