/*
 * Plain data holders for one loaded project. ProjectFile.Load sets their properties from
 * attributes by reflection and adds each object to the static lists here, which are shared for the
 * whole process until the next Load clears them. Items refer to each other by numeric ID, not by
 * reference. The Get...ByID helpers resolve those IDs with a linear search that returns the first
 * match or null, so with duplicate IDs only the first item is ever found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selsatia.Common.Core.Enum;

namespace Quadconverter.Datatypes
{
	internal class User
	{
		public long ID { get; set; }
		public string Name { get; set; } = "";
		public string Caption { get; set; }
		public string Password { get; set; }
		public long UserGroup { get; set; }
		public UserType UserType { get; set; }

		public override string ToString() => Name;
	}

	internal static class Users
	{
		/// <summary>
		/// Shared by every caller in the process; Load clears it before reading, so it holds only
		/// the last loaded project's users.
		/// </summary>
		public static readonly List<User> Instances = new List<User>();
	}

	internal class Usergroup
	{
		public long ID { get; set; }
		/// <summary>
		/// Enum.Parse accepts numbers, so Function2="3" stores the value 3 although only NO_KEY (0)
		/// is named; an absent attribute leaves NO_KEY.
		/// </summary>
		public FunctionKeysEnum Function1 { get; set; }
		public FunctionKeysEnum Function2 { get; set; }
		public FunctionKeysEnum Function3 { get; set; }
		public FunctionKeysEnum Function4 { get; set; }
		/// <summary>
		/// ID of the group's browser; 0 is none chosen.
		/// </summary>
		public long Browser { get; set; }
	}

	internal static class Usergroups
	{
		public static readonly List<Usergroup> Instances = new List<Usergroup>();
	}

	internal class Terminal
	{
		public string Caption { get; set; }
		public long Shortcut1 { get; set; }
		public long Shortcut2 { get; set; }
		public long Shortcut3 { get; set; }
		public long Shortcut4 { get; set; }
	}

	internal static class Terminals
	{
		public static readonly List<Terminal> Instances = new List<Terminal>();
	}

	internal class Floor
	{
		public long ID { get; set; }
		/// <summary>
		/// 0 for a root floor.
		/// </summary>
		public long ParentID { get; set; }
		/// <summary>
		/// ChildFloors and ChildRooms stay empty while the file is read; Load fills them in a
		/// second pass once all floors and rooms are known.
		/// </summary>
		public List<Floor> ChildFloors { get; } = new List<Floor>();
		public List<Room> ChildRooms { get; } = new List<Room>();

		public static Floor GetFloorByID(long id, ICollection<Floor> floors) => floors.FirstOrDefault(f => f.ID == id);

		public override string ToString() => ID.ToString();
	}

	internal class Room
	{
		public long ID { get; set; }
		/// <summary>
		/// Links a room to a floor by ID; a room whose FloorID matches no floor stays in the room
		/// list but is attached to no floor.
		/// </summary>
		public long FloorID { get; set; }

		public static Room GetRoomByID(long id, ICollection<Room> rooms) => rooms.FirstOrDefault(r => r.ID == id);

		public override string ToString() => ID.ToString();
	}

	internal class Template
	{
	}

	internal class Device
	{
		public long ID { get; set; }
		/// <summary>
		/// Each slot with the ID it is connected to; 0 is not connected.
		/// </summary>
		public Dictionary<Slot, long> TplToSlotIDs { get; } = new Dictionary<Slot, long>();
		/// <summary>
		/// Each parameter with its value as text.
		/// </summary>
		public Dictionary<Parameter, string> Tpl2Params { get; } = new Dictionary<Parameter, string>();
		public bool HasTimer { get; set; }
		public long TimerID { get; set; }

		public static Device GetDeviceByID(long id, ICollection<Device> devices) => devices.FirstOrDefault(d => d.ID == id);

		public override string ToString() => ID.ToString();
	}

	internal class Slot
	{
		public long ID { get; set; }
		public bool Required { get; set; }

		public override string ToString() => ID.ToString();
	}

	internal class Parameter
	{
		/// <summary>
		/// A parameter without a Type attribute stays Float, the value 0.
		/// </summary>
		internal enum ParameterType
		{
			Float,
			Integer
		}

		public long ID { get; set; }
		public ParameterType Type { get; set; }
		/// <summary>
		/// The bounds are doubles for both parameter types, while the value itself stays as text in
		/// the device's Tpl2Params.
		/// </summary>
		public double MinValue { get; set; }
		public double MaxValue { get; set; }
	}

	internal class Function
	{
		public long ID { get; set; }
		public string Caption { get; set; }
		public List<FunctionDevice> FunctionDevices { get; } = new List<FunctionDevice>();

		/// <summary>
		/// Matches on the decimal text of ID, so "7" finds function 7 but "07" or " 7" finds
		/// nothing.
		/// </summary>
		public static Function GetFunctionByID(string id, ICollection<Function> functions) => functions.FirstOrDefault(f => f.ID.ToString() == id);
	}

	internal class FunctionDevice
	{
		public long ID { get; set; }
		public long DeviceID { get; set; }
	}

	internal static class Functions
	{
		public static readonly List<Function> Instances = new List<Function>();
	}

	internal class Menu
	{
		/// <summary>
		/// A menu without a List attribute stays ROOM, the value 0.
		/// </summary>
		internal enum MenuListEnum
		{
			ROOM,
			FLOOR,
			FUNCTION,
			APPURL
		}

		/// <summary>
		/// State display of the button; 0 is none.
		/// </summary>
		internal enum STM
		{
			UNAVAILABLE,
			VALUEBASED,
			LED_ONEOBJ,
			LED_TWOOBJ_AND,
			LED_TWOOBJ_OR
		}

		/// <summary>
		/// Action on a long press; 0 is none.
		/// </summary>
		internal enum ActionMode
		{
			ROOM = 1,
			FUNCTION,
			DIRECT_CO,
			MOMENTARY_CO
		}

		public long ID { get; set; }
		public MenuListEnum List { get; set; }
		public long RoomID { get; set; }
		public long FloorID { get; set; }
		public long FunctionID { get; set; }
		public STM StateType { get; set; }
		public long COState { get; set; }
		public long COStateColor { get; set; }
		public ActionMode SecondAction { get; set; }
		public long SecondRoom { get; set; }
		public long SecondFunction { get; set; }
		public long SecondCo { get; set; }
		public bool SecondUsePin { get; set; }
		public long SecondPinCo { get; set; }
		public string Icon { get; set; }
		/// <summary>
		/// A Common.Menu.UrlModeType.
		/// </summary>
		public int UrlMode { get; set; }
		public string Url0 { get; set; }
		public long UserGroups { get; set; }

		public bool HasUnboundAppUrl => !Uri.IsWellFormedUriString(Url0, UriKind.Absolute);

		public override string ToString() => ID.ToString();
	}

	internal static class Menus
	{
		public static readonly List<Menu> Instances = new List<Menu>();
	}

	internal class DesignSelection : List<string>
	{
		/// <summary>
		/// UseDesign="" parses to an empty list, so Any is false; "Standard, Extra" gives two names
		/// and true.
		/// </summary>
		public bool Any => Count > 0;
	}

	internal static class Design
	{
		public static long ID { get; set; }
		/// <summary>
		/// Names of the designs selected for the project.
		/// </summary>
		public static DesignSelection UseDesign { get; set; } = new DesignSelection();
	}

	internal static class Localization
	{
		public static long ID { get; set; }
		public static bool UseL10N { get; set; }
		public static string DefaultLanguage { get; set; }
		/// <summary>
		/// Filled from a comma list, so "de,en" becomes ["de", "en"]; Load replaces this list
		/// rather than clearing it.
		/// </summary>
		public static List<string> ProjectLanguages { get; set; } = new List<string>();
	}
}
