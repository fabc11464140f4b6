/*
 * Loads a project file in one forward pass. Each known element becomes an object filled from its
 * attributes by reflection and goes into its static list. After reading, a second pass links
 * floors to their parents and rooms to their floors. Any exception, whether from bad XML or a
 * value that can't be converted, leaves Load for Main to report.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

using Quadconverter.Datatypes;
using Quadconverter.Datatypes.PluginDatatypes;
using Quadconverter.OutputFiles;
using Common.Menu;

namespace Quadconverter
{
	/// <summary>
	/// Loads a project file into the collections the validator reads: an element per item,
	/// its attributes named after the item's properties. A Slot and a Parameter belong to the
	/// Device before them, a FunctionDevice to the Function, a MyTouchButton to the MyTouch and
	/// a PluginInstance to the Plugin.
	/// </summary>
	internal static class ProjectFile
	{
		internal static void Load(string filename)
		{
			// Clearing first keeps a second Load in the same process from adding to the previous
			// project's items.
			Clear();
			Device device = null;
			Function function = null;
			MyTouch myTouch = null;
			Plugin plugin = null;

			using (XmlReader reader = XmlReader.Create(filename))
			{
				// Lands on the root element; the loop's first Read moves past it, so the root's
				// name and attributes are never matched.
				reader.MoveToContent();
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						switch (reader.Name)
						{
							case "Design":
								// Design and Localization are static classes, so passing a null
								// target makes Fill set their static properties.
								Fill(typeof(Design), null, reader);
								break;
							case "Localization":
								Fill(typeof(Localization), null, reader);
								break;
							case "User":
								Users.Instances.Add(Fill(new User(), reader));
								break;
							case "Usergroup":
								Usergroups.Instances.Add(Fill(new Usergroup(), reader));
								break;
							case "Terminal":
								Terminals.Instances.Add(Fill(new Terminal(), reader));
								break;
							case "Template":
								Templates.Availables.Add(Fill(new Template(), reader));
								break;
							case "Floor":
								BuildingStructure.Floors.Add(Fill(new Floor(), reader));
								break;
							case "Room":
								BuildingStructure.Rooms.Add(Fill(new Room(), reader));
								break;
							case "Device":
								device = Fill(new Device(), reader);
								Devices.Instances.Add(device);
								break;
							// A Slot read before any Device finds device null and throws, which
							// Main reports as an invalid file. Keys are fresh Slot objects
							// compared by reference, so two slots with the same ID are both kept;
							// a missing Connected attribute gives 0.
							case "Slot":
								// The slot's Connected attribute is the ID it is connected to.
								device.TplToSlotIDs.Add(Fill(new Slot(), reader), (long)Parse(reader.GetAttribute("Connected") ?? "0", typeof(long)));
								break;
							case "Parameter":
								// Value is kept as raw text, and is null when the attribute is
								// absent.
								device.Tpl2Params.Add(Fill(new Parameter(), reader), reader.GetAttribute("Value"));
								break;
							case "Function":
								function = Fill(new Function(), reader);
								Functions.Instances.Add(function);
								break;
							case "FunctionDevice":
								function.FunctionDevices.Add(Fill(new FunctionDevice(), reader));
								break;
							case "Menu":
								Menus.Instances.Add(Fill(new Menu(), reader));
								break;
							case "Plugin":
								plugin = Fill(new Plugin(), reader);
								Plugins.ProjectPlugins.Add(plugin);
								break;
							case "PluginInstance":
								// Parent and ParentPlugin are set before Fill, so a Parent
								// attribute on the element would replace the plug-in's ID.
								Plugins.Instances.Add(Fill(new PluginInstance { Parent = plugin.ID, ParentPlugin = plugin }, reader));
								break;
							case "MyTouch":
								myTouch = Fill(new MyTouch(), reader);
								MyTouch.Instances.Add(myTouch);
								break;
							case "MyTouchButton":
								myTouch.Buttons.Add(Fill(new MyTouchButton(), reader));
								break;
							case "Browser":
								Browsers.Instances.Add(Fill(new Browser(), reader));
								break;
						}
					}
				}
			}

			// A floor with ParentID 0 becomes a root. A floor whose parent is itself or missing,
			// such as ParentID 9 with no floor 9, is attached nowhere. With duplicate IDs, the
			// child joins the first floor that has the parent ID.
			foreach (Floor f in BuildingStructure.Floors)
			{
				Floor parent = Floor.GetFloorByID(f.ParentID, BuildingStructure.Floors);
				if (f.ParentID == 0)
				{
					BuildingStructure.RootFloors.Add(f);
				}
				else if (parent != null && parent != f)
				{
					parent.ChildFloors.Add(f);
				}
			}
			foreach (Room r in BuildingStructure.Rooms)
			{
				Floor.GetFloorByID(r.FloorID, BuildingStructure.Floors)?.ChildRooms.Add(r);
			}
		}

		private static void Clear()
		{
			Devices.Instances.Clear();
			BuildingStructure.Floors.Clear();
			BuildingStructure.Rooms.Clear();
			BuildingStructure.RootFloors.Clear();
			Templates.Availables.Clear();
			Users.Instances.Clear();
			Usergroups.Instances.Clear();
			Terminals.Instances.Clear();
			Functions.Instances.Clear();
			Menus.Instances.Clear();
			MyTouch.Instances.Clear();
			Browsers.Instances.Clear();
			Plugins.ProjectPlugins.Clear();
			Plugins.Instances.Clear();
			Design.ID = 0;
			Design.UseDesign = new DesignSelection();
			Localization.ID = 0;
			Localization.UseL10N = false;
			Localization.DefaultLanguage = null;
			Localization.ProjectLanguages = new List<string>();
		}

		private static T Fill<T>(T item, XmlReader reader)
		{
			// typeof(T) is the static type argument, so Fill(new User(), reader) looks properties
			// up on User.
			Fill(typeof(T), item, reader);
			return item;
		}

		/// <summary>
		/// Sets each property named by an attribute; other attributes are passed over.
		/// </summary>
		private static void Fill(Type type, object item, XmlReader reader)
		{
			while (reader.MoveToNextAttribute())
			{
				// GetProperty is case-sensitive and finds only public properties, so "id" does not
				// set ID. Connected and Value, which no property matches, are left for the caller.
				var property = type.GetProperty(reader.Name);
				// UrlMode="CUSTOM" and UrlMode="1" both store 1.
				if (property != null)
				{
					// UrlMode holds a UrlModeType as a number.
					property.SetValue(item, property.Name == "UrlMode" ? (int)(UrlModeType)Parse(reader.Value, typeof(UrlModeType)) : Parse(reader.Value, property.PropertyType));
				}
			}
			// Returns the reader to the element, so the Slot and Parameter cases can still call
			// GetAttribute after Fill and the next Read continues from there.
			reader.MoveToElement();
		}

		/// <summary>
		/// Enums by name or number, lists of names separated by commas, numbers in invariant culture.
		/// </summary>
		private static object Parse(string value, Type type)
		{
			if (type.IsEnum)
			{
				// Case is ignored and numbers are accepted, so "admin" gives Admin and "3" gives 3
				// even when 3 is unnamed; an unknown name throws.
				return Enum.Parse(type, value, true);
			}
			if (typeof(List<string>).IsAssignableFrom(type))
			{
				// The property's own type is created, so UseDesign gets a DesignSelection; "de,
				// en,," becomes ["de", "en"].
				var list = (List<string>)Activator.CreateInstance(type);
				list.AddRange(value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
				return list;
			}
			// Invariant culture reads "1.5" with a dot in every locale; "x" for a long throws
			// FormatException, which Main turns into kfxmlval.
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}
}
