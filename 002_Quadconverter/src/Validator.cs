/*
 * Checks the loaded project data for errors before conversion and logs each finding through Logger
 * with a severity, a key and the item it concerns. The internal Validate passes the static project
 * collections to the private overload. That overload runs every section in turn without stopping
 * early, so a single run reports every problem. A local flag only ever moves from true to false.
 * It is cleared by most fatal findings and by a few warnings (duplicate terminal shortcuts and no
 * templates, floors, rooms, devices or menus), while other warnings and some fatal logs leave it
 * as it is. ValidateXML separately checks only that a file parses as XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;

using Quadconverter.Datatypes;
using Quadconverter.Datatypes.PluginDatatypes;
using Quadconverter.OutputFiles;
using Selsatia.Common.Core;
using Selsatia.Common.Core.Enum;


namespace Quadconverter
{
	internal static class Validator
	{
		/// <summary>
		/// Returns the overload's result unchanged and adds a summary log line around it.
		/// </summary>
		internal static bool Validate()
		{
			bool isValid = false;
			Logger.LogInfo("START Validation");

			// Only these seven collections are passed in; designs, localization, functions, menus,
			// plug-ins, touch buttons and browsers are read from their static holders inside the
			// overload.
			if (Validate(Devices.Instances, BuildingStructure.Floors, BuildingStructure.Rooms, Templates.Availables, Users.Instances, Usergroups.Instances, Terminals.Instances))
			{
				Logger.LogInfo("Validation OK");
				isValid = true;
			}
			else
			{
				Logger.LogInfo("Validation FAILED");
			}

			return isValid;
		}

		private static bool Validate(ICollection<Device> devices, ICollection<Floor> floors, ICollection<Room> rooms, ICollection<Template> templates, ICollection<User> users, ICollection<Usergroup> usergroups, ICollection<Terminal> terminals)
		{
			// Starts true and is only ever assigned false below, so one failing check cannot be
			// undone by a later passing one.
			bool allOk = true;

			Logger.LogInfo("START validate designs");
			// A fatal error when no design is selected at all.
			if (!Design.UseDesign.Any)
			{
				Logger.LogError("Keine Designs ausgewählt.", Logger.ErrorType.Fatal, "kfnodesign", Logger.ItemType.None, Design.ID);
				allOk = false;
			}

			if (Localization.UseL10N)
			{
				Logger.LogInfo("START validate L10N");
				// Only checked when localization is enabled: the default language must be one of
				// the project languages.
				if (!Localization.ProjectLanguages.Contains(Localization.DefaultLanguage))
				{
					Logger.LogError($"DefaultLanguage [{Localization.DefaultLanguage}] missing in ProjectLanguages.", Logger.ErrorType.Fatal, "kfMissingDefaultLanguage", Logger.ItemType.Localization, Localization.ID);
					allOk = false;
				}
			}

			Logger.LogInfo("START validate users");
			if (users != null && users.Count > 0)
			{
				// With the password policy ignored, a bad password is still logged but only at
				// Info level, and the check at the password test below does not clear allOk.
				Logger.ErrorType pwdLevel = Program.IgnorePasswordPolicy ? Logger.ErrorType.Info : Logger.ErrorType.Fatal;

				bool systemAdminFound = false;
				bool isAdmin = false;
				// Maps each user group ID to whether at least one member is of type System or
				// Admin; only Admin users count as system administrators.
				Dictionary<long, bool> usergroupsMap = new Dictionary<long, bool>();

				foreach (User u in users)
				{
					// Valid group numbers are 1 to 60, the same range the plug-in and menu checks
					// read as bit positions.
					if (u.UserGroup <= 0 || u.UserGroup > 60)
					{
						Logger.LogError("Benutzergruppe '" + u.UserGroup + "' liegt außerhalb des Gültigkeitsbereichs bei Benutzer '" + u.ToString() + "'.", Logger.ErrorType.Fatal, "kfusergoor", Logger.ItemType.User, u.ID);
						allOk = false;
					}

					// Find Systemadmins
					if (u.UserType == UserType.Admin)
					{
						systemAdminFound = true;
					}
					// Find Groupadmins
					isAdmin = (u.UserType == UserType.System || u.UserType == UserType.Admin);
					// The map value can move from false to true but never back: a group whose
					// first member is not an admin starts false, and a later System or Admin
					// member in it sets true.
					if (usergroupsMap.ContainsKey(u.UserGroup))
					{
						if (isAdmin)
						{
							usergroupsMap[u.UserGroup] = isAdmin;
						}
					}
					else
					{
						usergroupsMap.Add(u.UserGroup, isAdmin);
					}

					// UserA und UserB have same Name?
					// UserA and UserB have same UserName?
					// UserName does not match all chars?
					var isPwdValid = ValidatePassword(u, pwdLevel);
					// The password is always validated and logged; it only affects the result when
					// the policy is enforced.
					if (!Program.IgnorePasswordPolicy && allOk && !isPwdValid)
					{
						allOk = isPwdValid;
					}

					// Compares each user with every other user, so a duplicate pair is logged
					// twice, once from each side. A duplicate login name is fatal, while a
					// duplicate caption is only a warning.
					foreach (User u2 in users)
					{
						if (u2.ID != u.ID)
						{
							if (u2.Name == u.Name)
							{
								Logger.LogError("Login-Name '" + u.Name + "' für Benutzer wurde mehrfach vergeben", Logger.ErrorType.Fatal, "kfmultipleloginname", Logger.ItemType.User, u.ID);
								allOk = false;
							}
							if (u2.Caption == u.Caption)
							{
								Logger.LogError("Bezeichnung '" + u.Caption + "' für Benutzer wurde mehrfach vergeben", Logger.ErrorType.Warning, "kfmultipleusername", Logger.ItemType.User, u.ID);
							}
						}
					}
					// The class lists ASCII letters, digits and printable ASCII punctuation, so
					// any other character in the login name (a space, an umlaut, any non-ASCII
					// letter) produces a match and a fatal error.
					if (Regex.IsMatch(u.Name, @"[^A-Za-z0-9!""#$%&'()*+,-./:;<=>?@\^_`{|}\]\[~\\]", RegexOptions.IgnoreCase))
					{
						Logger.LogError("Benutzer '" + u.Name + "' verwendet Umlaute oder nicht gültige Sonderzeichen im Benutzernamen.", Logger.ErrorType.Fatal, "kfuserchar", Logger.ItemType.User, u.ID);
						allOk = false;
					}
				}
				// Check for boolean list, if any group does not contain a admin
				foreach (bool adm in usergroupsMap.Values)
				{
					if (!adm)
					{
						Logger.LogError("Es gibt Benutzer in einer Gruppe, zu der es keinen Gruppen-Verwalter gibt.", Logger.ErrorType.Warning, "kfnogroupadmin", Logger.ItemType.User, 0);
					}
				}
				if (!systemAdminFound)
				{
					Logger.LogError("Es wurde kein Benutzer mit dem System-Verwalter-Recht festgelegt.", Logger.ErrorType.Fatal, "kfnosystemuser", Logger.ItemType.User, 0);
					allOk = false;
				}
			}
			else
			{
				Logger.LogError("Keine Benutzer vorhanden.", Logger.ErrorType.Fatal, "kwnousers", Logger.ItemType.None, 0);
				allOk = false;
			}
			//Benutzergruppen Überprüfung:
			if (usergroups != null && usergroups.Count > 0)
			{
				// Reports when any two of the four function keys share a value other than NO_KEY;
				// this is a warning only and allOk is untouched.
				foreach (var ug in usergroups)
				{
					//usergroup function#1 is set and functions are the same
					if ((ug.Function1 != FunctionKeysEnum.NO_KEY) && ((ug.Function1 == ug.Function2) || (ug.Function1 == ug.Function3) || (ug.Function1 == ug.Function4))
					    || ((ug.Function2 != FunctionKeysEnum.NO_KEY) && ((ug.Function2 == ug.Function3) || (ug.Function2 == ug.Function4)))
					    || ((ug.Function3 != FunctionKeysEnum.NO_KEY) && (ug.Function3 == ug.Function4)))
					{
						Logger.LogError("Die Funktionstasten wurden mit gleichen Funktion belegt.", Logger.ErrorType.Warning, "kfsamefunktionkey", Logger.ItemType.Usergroup, ug.ID);
					}
				}
			}


			// Endgeraete Überprüfung:
			if (terminals != null)
			{
				foreach (var dt in terminals)
				{
					// True means no duplicates were found. Values of 0 or below count as empty:
					// shortcuts 7,0,7,0 trip the first test, while 0,0,0,0 passes.
					var multipleShortcuts = true;

					if (dt.Shortcut1 > 0 &&
					    (dt.Shortcut1 == dt.Shortcut2 ||
						 dt.Shortcut1 == dt.Shortcut3 ||
						 dt.Shortcut1 == dt.Shortcut4))
					{
						multipleShortcuts = false;
					}
					if (dt.Shortcut2 > 0 &&
						(dt.Shortcut2 == dt.Shortcut3 ||
						 dt.Shortcut2 == dt.Shortcut4))

					{
						multipleShortcuts = false;
					}
					if (dt.Shortcut3 > 0 &&
						dt.Shortcut3 == dt.Shortcut4)
					{
						multipleShortcuts = false;
					}
					if (!multipleShortcuts)
					{
						Logger.LogError("Für das Endgerät '" + dt.Caption + "' wurden identische Benutzer für die Schnellwahltasten festgelegt.", Logger.ErrorType.Warning, "kfmultipleshortcut", Logger.ItemType.None, 0);
						// Unlike the function-key check, duplicate shortcuts clear allOk even
						// though they are logged as a warning.
						allOk = false;
					}
				}
			}


			Logger.LogInfo("START validate templates");
			// A missing template list is only a warning but still fails validation.
			if (templates == null || templates.Count == 0)
			{
				Logger.LogError("Keine Templates vorhanden.", Logger.ErrorType.Warning, "kwnotempl", Logger.ItemType.None, 0);
				allOk = false;
			}

			Logger.LogInfo("START validate floors");
			if (floors != null && floors.Count > 0)
			{
				// Linear duplicate check; duplicates are still added, so every further copy of an
				// ID is reported again.
				List<long> floorIDs = new List<long>();
				foreach (Floor f in floors)
				{
					// Check same floor id:
					if (floorIDs.Contains(f.ID)) {
						Logger.LogError("FloorID (" + f.ID + ") ist doppelt.", Logger.ErrorType.Fatal, "kfdoubfloo", Logger.ItemType.Floor, f.ID);
						allOk = false;
					}
					floorIDs.Add(f.ID);
					// Check parent floors:
					if (0 == f.ParentID)
					{
						// Root-search
						if (Floor.GetFloorByID(f.ID, BuildingStructure.RootFloors) == null)
						{
							// ParentID 0 marks a root floor, which must itself be registered in
							// BuildingStructure.RootFloors by its own ID.
							Logger.LogError("Floor " + f + ": Elternfloor nicht registriert", Logger.ErrorType.Fatal, "kffloopar", Logger.ItemType.Floor, f.ID);
							allOk = false;
						}
					} else
					{
						// Non-root floors need their parent among the floors passed in.
						if (null == Floor.GetFloorByID(f.ParentID, floors))
						{
							Logger.LogError("Floor " + f + ": Elternfloor nicht gefunden", Logger.ErrorType.Fatal, "kffloopar", Logger.ItemType.Floor, f.ID);
							allOk = false;
						}
					}
					// Needed separately because a floor naming itself as parent passes the lookup
					// above by finding itself.
					if (f.ID == f.ParentID)
					{
						Logger.LogError("Floor " + f + ": darf kein eigener Elternfloor sein", Logger.ErrorType.Fatal, "kfflooown", Logger.ItemType.Floor, f.ID);
						allOk = false;
					}
				}

				// Walks each floor's subtree; its findings are logged but never clear allOk.
				foreach (Floor f in floors) {
					// Check if both rooms and floors are contained in one floor:
					CheckFloorsRecursive(f);
				}
			}
			else
			{
				Logger.LogError("Keine Floors vorhanden.", Logger.ErrorType.Warning, "kwnofloo", Logger.ItemType.None, 0);
				allOk = false;
			}

			Logger.LogInfo("START validate rooms");
			// A room must point at an existing floor through FloorID.
			if (rooms != null && rooms.Count > 0)
			{
				// Room IDs are checked for duplicates only among rooms.
				List<long> roomIDs = new List<long>();
				foreach (Room r in rooms)
				{
					// Check same room id:
					if (roomIDs.Contains(r.ID)) {
						Logger.LogError("RaumID (" + r.ID + ") ist doppelt.", Logger.ErrorType.Fatal, "kfdoubroom", Logger.ItemType.Room, r.ID);
						allOk = false;
					}
					roomIDs.Add(r.ID);
					// Check parent floors:
					if (null == Floor.GetFloorByID(r.FloorID, floors))
					{
						Logger.LogError("Raum " + r + ": Elternraum nicht gefunden.", Logger.ErrorType.Fatal, "kfroompar", Logger.ItemType.Room, r.ID);
						allOk = false;
					}
				}
				// Repeats the floor-content walk from the floor section, so mixed floors are
				// logged again here; the result is still unaffected.
				foreach (Floor f in floors) {
					// Check if both rooms and floors are contained in one floor:
					CheckFloorsRecursive(f);
				}
			}
			else
			{
				Logger.LogError("Keine Räume vorhanden.", Logger.ErrorType.Warning, "kwnoroom", Logger.ItemType.None, 0);
				allOk = false;
			}

			Logger.LogInfo("START validate devices");
			if (devices != null && devices.Count > 0)
			{
				foreach (Device dev in devices)
				{
					// A connected slot holds a nonzero ID; 0 is only an error for slots marked
					// Required.
					foreach (Slot slot in dev.TplToSlotIDs.Keys)
					{
						if (dev.TplToSlotIDs[slot] == 0 && slot.Required)
						{
							Logger.LogError("Slot " + slot + " im Gerät " + dev + " ist nicht verbunden.", Logger.ErrorType.Fatal, "kwslotcon", Logger.ItemType.Device, dev.ID);
							allOk = false;
						}
					}

					foreach (Parameter param in dev.Tpl2Params.Keys)
					{
						// Only numeric parameters are range-checked, and integers are parsed as
						// doubles too. Parsing uses the invariant culture, so "12.5" against
						// limits 0 to 10 warns. Text that does not parse is skipped silently, and
						// out-of-range values are warnings only.
						if (param.Type == Parameter.ParameterType.Float || param.Type == Parameter.ParameterType.Integer)
						{
							double dbl = 0;
							if (Double.TryParse(dev.Tpl2Params[param],	System.Globalization.NumberStyles.Float, 
								System.Globalization.NumberFormatInfo.InvariantInfo, out dbl))
							{
								if (dbl < param.MinValue || dbl > param.MaxValue)
								{
									Logger.LogError("Wert " + param.ID + " im Gerät " + dev + " nicht in den Min/Max Grenzen.(" +
										" " + param.MinValue.ToString() + " <= " + dbl + " <= " + param.MaxValue.ToString() + " )", Logger.ErrorType.Warning, "kwparamvalueminmax", Logger.ItemType.Device, dev.ID);
								}
							}
						}
					}

					// A device with a timer needs a nonzero TimerID.
					if (dev.HasTimer && dev.TimerID == 0)
					{
						Logger.LogError("TimerID=0 in Gerät: " + dev.ToString(), Logger.ErrorType.Fatal, "kfdevtim", Logger.ItemType.Device, dev.ID);
						allOk = false;
					}
				}
			}
			else
			{
				Logger.LogError("Keine Geräte vorhanden.", Logger.ErrorType.Warning, "kwnodev", Logger.ItemType.None, 0);
				allOk = false;
			}

			Logger.LogInfo("START validate functions");
			// Each function's devices must exist in devices by ID. A null function list or a null
			// device list is skipped.
			if (Functions.Instances != null)
			{
				foreach (Function function in Functions.Instances) {
					if (function.FunctionDevices != null) {
						foreach (FunctionDevice fd in function.FunctionDevices) {
							if (Device.GetDeviceByID(fd.DeviceID, devices) == null) {
								Logger.LogError("Konnte Gerät '" + fd.DeviceID + "' für Funktion '" + function.Caption + "' nicht finden.", Logger.ErrorType.Fatal, "kffundevnf", Logger.ItemType.Function, function.ID);
								allOk = false;
							}
						}
					}
				}
			}

			Logger.LogInfo("START validate menus");
			if (Menus.Instances != null && Menus.Instances.Count > 0)
			{
				foreach (Menu m in Menus.Instances)
				{
					// Check this menu button
					switch (m.List)
					{
						// The menu's list type decides which target must exist. Function IDs are
						// looked up by their string form, and an unbound AppUrl only warns.
						case Menu.MenuListEnum.ROOM:
							if (null == Room.GetRoomByID(m.RoomID, rooms))
							{
								Logger.LogError("Menu " + m + ": Raum nicht gefunden.", Logger.ErrorType.Fatal, "kfmenuroom", Logger.ItemType.Menu, m.ID);
								allOk = false;
							}
							break;
						case Menu.MenuListEnum.FLOOR:
							if (null == Floor.GetFloorByID(m.FloorID, floors)) {
								Logger.LogError("Menu " + m + ": Gebäudeteil nicht gefunden.", Logger.ErrorType.Fatal, "kfmenufloor", Logger.ItemType.Menu, m.ID);
								allOk = false;
							}
							break;
						case Menu.MenuListEnum.FUNCTION:
							if (null == Function.GetFunctionByID(m.FunctionID.ToString(), Functions.Instances)) {
								Logger.LogError("Menu " + m + ": Funktion nicht gefunden.", Logger.ErrorType.Fatal, "kfmenufunc", Logger.ItemType.Menu, m.ID);
								allOk = false;
							}
							break;
						case Menu.MenuListEnum.APPURL:
							if (m.HasUnboundAppUrl)
							{
								Logger.LogError($"Menu \"{m}\": Potentially invalid AppUrl.", Logger.ErrorType.Warning, "kwinvalidappurl", Logger.ItemType.Menu, m.ID);
							}
							break;
						default:
							break;
					}

					// Every menu whose state type is not UNAVAILABLE needs a state object.
					// LED_TWOOBJ_OR also needs a color object, and the other cases add nothing.
					if ((m.StateType != Menu.STM.UNAVAILABLE) && (m.COState == 0))
					{
						Logger.LogError("Menu " + m + ": K.-Objket nicht belegt.", Logger.ErrorType.Fatal, "kf_co_not_assigned", Logger.ItemType.Menu, m.ID);
						allOk = false;
					}
					switch (m.StateType)
					{
						case Menu.STM.LED_TWOOBJ_OR:
							if (m.COStateColor == 0)
							{
								Logger.LogError("Menu " + m + ": K.-Objket nicht belegt.", Logger.ErrorType.Fatal, "kf_co_not_assigned", Logger.ItemType.Menu, m.ID);
								allOk = false;
							}
							break;
						case Menu.STM.UNAVAILABLE:
							break;
						case Menu.STM.VALUEBASED:
							break;
						case Menu.STM.LED_ONEOBJ:
							break;
						case Menu.STM.LED_TWOOBJ_AND:
							break;
						default:
							break;
					}

					// Check secondary action:
					switch (m.SecondAction)
					{
						// The long-press action is checked like the primary one; both direct and
						// momentary modes need SecondCo.
						case Menu.ActionMode.ROOM:
							if (null == Room.GetRoomByID(m.SecondRoom, rooms))
							{
								Logger.LogError("Menu " + m + ": Raum für langen Tastendruck nicht gefunden.", Logger.ErrorType.Fatal, "kfmenuroom", Logger.ItemType.Menu, m.ID);
								allOk = false;
							}
							break;
						case Menu.ActionMode.FUNCTION:
							if (null == Function.GetFunctionByID(m.SecondFunction.ToString(), Functions.Instances)) {
								Logger.LogError("Menu " + m + ": Gewerk für langen Tastendruck nicht gefunden.", Logger.ErrorType.Fatal, "kfmenufunc", Logger.ItemType.Menu, m.ID);
								allOk = false;
							}
							break;
						case Menu.ActionMode.DIRECT_CO: case Menu.ActionMode.MOMENTARY_CO:
							if (m.SecondCo == 0)
							{
								Logger.LogError("Menu " + m + ": K.-Objket für langen Tastendruck nicht belegt.", Logger.ErrorType.Fatal, "kf_co_not_assigned", Logger.ItemType.Menu, m.ID);
								allOk = false;
							}
							break;
						default:
							break;
					}
					// Pin protection for the long press needs its own object, except for
					// LED_TWOOBJ_OR menus, where the test is skipped.
					if (m.StateType != Menu.STM.LED_TWOOBJ_OR && m.SecondUsePin && m.SecondPinCo == 0)
					{
						Logger.LogError("Menu " + m + ": K.-Objket für langen Tastendruck Pin-Schutz nicht belegt.", Logger.ErrorType.Fatal, "kf_co_not_assigned", Logger.ItemType.Menu, m.ID);
						allOk = false;
					}


					if (m.Icon == null || m.Icon == "")
					{
						Logger.LogError("Menu " + m + ": Symbol fehlt.", Logger.ErrorType.Fatal, "kfmenusymnf", Logger.ItemType.Menu, m.ID);
						allOk = false;
					}

					// An empty custom URL is logged as fatal but does not clear allOk; the same
					// holds for touch buttons and browsers below.
					if (m.UrlMode == (int)Common.Menu.UrlModeType.CUSTOM)
					{
						if (m.Url0 == null || m.Url0 == "")
						{
							Logger.LogError("URL des Browser ist ungültig", Logger.ErrorType.Fatal, "kfbrowsempty", Logger.ItemType.Menu, m.ID);
						}
					}
				}
			}
			else
			{
				//No menus
				Logger.LogError("Kein Menü vorhanden.", Logger.ErrorType.Warning, "kwnomenu", Logger.ItemType.None, 0);
				// Missing menus fail validation, while missing plug-ins, touch buttons or browsers
				// do not.
				allOk = false;
			}

			Logger.LogInfo("START validate plugins");
			if (Plugins.ProjectPlugins != null && Plugins.ProjectPlugins.Count > 0)
			{
				foreach (var p in Plugins.ProjectPlugins)
				{
					if (p.InstanceCount > 0)
					{
						// InstanceCount is the limit per user group, and plug-ins with 0 are
						// skipped. Slot j counts this plug-in's instances visible to group j, for
						// j from 1 to 60.
						var groupCount = new int[61];
						var count = 0;
						for(var i = 0; i < groupCount.Length; i++)
						{
							groupCount[i] = 0;
						}
						foreach (var inst in Plugins.Instances)
						{
							if (inst.ParentPlugin == p)
								{
									for(var j = 0; j < groupCount.Length; j++)
									{
										// Bit j-1 of UserGroups marks group j: (2L << j-1)/2
										// equals 1L << (j-1), e.g. j=3 gives (2<<2)/2 = 4. Index 0
										// evaluates 2L << -1, a shift by 63 that gives 0, so slot
										// 0 stays 0; the report loop starts at 1.
										groupCount[j] += ((inst.UserGroups & (2L << j - 1) / 2L) > 0) ? 1 : 0;
									}
							}
						}
						var exceededGroups = "";
						// count ends as the highest per-group total, and exceededGroups lists
						// every group over the limit. With a limit of 2, three instances in group
						// 3 and four in group 7 give count 4 and "3, 7, ".
						for(var k = 1; k < groupCount.Length; k++)
						{
							if(count < groupCount[k]) count = groupCount[k];
							if(groupCount[k] > p.InstanceCount) exceededGroups += k.ToString() + ", ";
						}

						// count above the limit means at least one group was appended, so cutting
						// the trailing ", " is always possible. Each instance of the plug-in gets
						// a fatal entry, but allOk is unchanged.
						if (count > p.InstanceCount)
						{
							foreach (var inst in Plugins.Instances)
							{
								if (inst.ParentPlugin == p)
								{
									Logger.LogError("Maximale Anzahl bei Instanzen eines Plugins überschritten", Logger.ErrorType.Fatal, "kfmaxplug", Logger.ItemType.Plugin, inst.ID, exceededGroups.Substring(0, exceededGroups.Length - 2));
								}
							}
						}
					}
				}
			}

			Logger.LogInfo("START validate MyTouchButtons");
			// A touch button without an icon fails validation.
			if (MyTouch.Instances != null && MyTouch.Instances.Count > 0)
			{
				foreach (var mtb in MyTouch.Instances)
				{
					foreach (var but in mtb.Buttons)
					{
						if (but.Icon == null || but.Icon == "")
						{
							Logger.LogError("MyTouchbutton " + but.ToString() + ": Symbol fehlt.", Logger.ErrorType.Fatal, "kfmytosymnf", Logger.ItemType.MyTouchButton, but.ID);
							allOk = false;
						}

						if (but.UrlMode == (int)Common.Menu.UrlModeType.CUSTOM)
						{
							if (but.Url0 == null || but.Url0 == "")
							{
								Logger.LogError("URL des Browser ist ungültig", Logger.ErrorType.Fatal, "kfbrowsempty", Logger.ItemType.MyTouchButton, but.ID);
							}
						}
					}
				}
			}

			Logger.LogInfo("START validate Browsers");
			if (Browsers.Instances != null && Browsers.Instances.Count > 0)
			{
				foreach (var b in Browsers.Instances)
				{
					if (b.UrlMode == (int)Common.Menu.UrlModeType.CUSTOM)
					{
						if (b.Url0 == null || b.Url0 == "")
						{
							Logger.LogError("URL des Browser ist ungültig", Logger.ErrorType.Fatal, "kfbrowsempty", Logger.ItemType.Browser, b.ID);
						}
					}
				}
			}

			Logger.LogInfo("START check use IE");
			// Groups that have at least one user. The query is lazy and runs again in each loop
			// below. If users is null, the count is null, which differs from 0, so every group
			// counts as used.
			var usedUsergroups = usergroups?.Where(ug => users?.Count(u => ug.ID == u.UserGroup) != 0);

			// IE in Plugins
			if (usedUsergroups != null)
				foreach (var usedUsergroup in usedUsergroups)
				{
					// Warns per used group whose browser is marked UseIE. A null browser list
					// yields null, which is not greater than 0, so no warning is raised.
					if (Browsers.Instances?.Count(b => b.UseIE && b.ID == usedUsergroup.Browser) > 0)
					{
						Logger.LogError("IE ist abgekündigt, wird aber noch benutzt!", Logger.ErrorType.Warning, "wBrowserDeprecated", Logger.ItemType.Usergroup, usedUsergroup.ID);
					}
				}

			// IE in Menu-Buttons
			if (Menus.Instances != null && Menus.Instances.Count > 0)
			{
				foreach (var menu in Menus.Instances)
				{
					// Only menus with a URL mode set are checked. A group with no browser (ID 0)
					// also counts as using IE, and the break limits each menu to one warning.
					if (menu.UrlMode != (int) Common.Menu.UrlModeType.UNSET)
					{
						if (usedUsergroups != null)
							foreach (var usedUsergroup in usedUsergroups)
							{
								// Bit j-1 of menu.UserGroups marks group j, as for plug-in
								// instances.
								var isInGroup = (menu.UserGroups & (2L << (int)usedUsergroup.ID - 1) / 2L) > 0;
								if (isInGroup)
								{
									if (usedUsergroup.Browser == 0
									    || Browsers.Instances?.Count(b => b.UseIE && b.ID == usedUsergroup.Browser) > 0)
									{
										Logger.LogError("IE ist abgekündigt, wird aber noch benutzt!", Logger.ErrorType.Warning, "wBrowserDeprecated", Logger.ItemType.Menu, menu.ID);
										break;
									}
								}
							}
					}
				}
			}

			// IE in Menu-Plugins
			foreach (var plugin in Plugins.Instances.Where(p => p.Parent.Equals("0-9")))
			{
				// Instances whose Parent equals "0-9" keep settings in an XML file named
				// Parent_ID.xml under Program.PluginInstancePath. The whole file is read first,
				// and any failure leaves buffer null so the XML step is skipped.
				byte[] buffer = null;
				var useIE = false;

				// get data from xml files if exist
				try
				{
					var pluginfile = Path.Combine(Program.PluginInstancePath, plugin.Parent + "_" + plugin.ID + ".xml");
					if (File.Exists(pluginfile))
					{
						using (FileStream fs = File.OpenRead(pluginfile))
						{
							buffer = new byte[fs.Length];
							fs.Read(buffer, 0, buffer.Length);
						}
					}
				}
				catch (Exception)
				{
					// file not exist or no permissions, no buffer -> ignore
				}

				// only read xml if data exists
				if (buffer != null)
				{
					try
					{
						using (XmlReader r = XmlReader.Create(new MemoryStream(buffer)))
						{
							r.MoveToContent();
							// An empty root element has nothing to scan, and useIE stays false.
							if (!r.IsEmptyElement)
							{
								while (r.Read())
								{
									if (r.NodeType == XmlNodeType.Element)
									{
										switch (r.Name)
										{
											case "settings":
												// Each settings element overwrites the flag. A
												// missing or unparseable attribute sets it to false,
												// so the last settings element wins.
												bool.TryParse(r.GetAttribute("use_ie"), out useIE);
												break;
										}
									}
								}
							}
						}
					}
					catch (Exception)
					{
						// invalid file, no settings -> useIE is false
					}
				}
				if (useIE)
				{
					Logger.LogError("IE ist abgekündigt, wird aber noch benutzt!", Logger.ErrorType.Warning, "wBrowserDeprecated", Logger.ItemType.Plugin, plugin.ID);
				}
			}

			// Warnings for IE use never affect the result.
			return allOk;
		}


		/// <summary>
		/// Loads the whole file into an XmlDocument. Any exception, such as a missing file or
		/// malformed markup, is logged as fatal with its full text and yields false. No schema is
		/// applied, so only well-formedness is checked.
		/// </summary>
		internal static bool ValidateXML(string filename)
		{
			var xmlDocument = new XmlDocument();

			try
			{
				xmlDocument.Load(filename);
			}
			catch (Exception ex)
			{
				Logger.LogError("XML-Datei '" + filename + "' ist ungültig (" + ex.ToString() + ")", Logger.ErrorType.Fatal, "kfxmlval", Logger.ItemType.None, 0);
				return false;
			}

			return true;
		}




		/// <summary>
		/// Checks if floors are valid, contain either other floors or rooms.
		/// </summary>
		private static void CheckFloorsRecursive(Floor floor) {
			// Logs a fatal error for a floor holding both child floors and rooms, then recurses
			// through child floors only. It returns nothing, so callers' results are unaffected.
			if (floor.ChildFloors.Count > 0 && floor.ChildRooms.Count > 0) {
				Logger.LogError("Ebene enthält Ebenen und Räume", Logger.ErrorType.Fatal, "kfflooroom", Logger.ItemType.Floor, floor.ID);
			}
			foreach (Floor f in floor.ChildFloors) {
				CheckFloorsRecursive(f);
			}
		}

		/// <summary>
		/// Validate password.
		/// </summary>
		private static bool ValidatePassword(User user, Logger.ErrorType errorType = Logger.ErrorType.Fatal)
		{
			// Accepts the password only when the returned reason orders after IncorretPasswordLen,
			// so this depends on the enum's declared order.
			var isValid = (PasswordValidator.Validate(user.Password, user.Name) > PasswordInvalidReason.IncorretPasswordLen);
			if (!isValid)
			{
				Logger.LogError("Password invalid!", errorType, "kfpwdinvalid", Logger.ItemType.User, user.ID);
			}
			return isValid;
		}
		/// <summary>
		/// One shared validator instance serves every user check.
		/// </summary>
		private static readonly IPasswordValidator PasswordValidator = new PasswordValidator();
	}
}
