/*
 * Static lists shared across the process, filled and cleared by ProjectFile.Load; RootFloors is
 * derived after reading, never from an attribute.
 */
using System.Collections.Generic;
using Quadconverter.Datatypes;

namespace Quadconverter.OutputFiles
{
	internal static class Devices
	{
		public static readonly List<Device> Instances = new List<Device>();
	}

	internal static class BuildingStructure
	{
		/// <summary>
		/// Holds every floor read, whether or not it has a valid parent.
		/// </summary>
		public static readonly List<Floor> Floors = new List<Floor>();
		public static readonly List<Room> Rooms = new List<Room>();
		/// <summary>
		/// The floors whose ParentID is 0.
		/// </summary>
		public static readonly List<Floor> RootFloors = new List<Floor>();
	}

	internal static class Templates
	{
		public static readonly List<Template> Availables = new List<Template>();
	}
}
