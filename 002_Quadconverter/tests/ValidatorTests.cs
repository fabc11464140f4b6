/*
 * Each test writes a project to a new temporary folder, runs Program.Main on it with standard
 * output captured, and checks the exit code and the log lines. Most cases are built from one valid
 * project by a single text replacement, so each case isolates one rule.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

// The validator and its collections are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quadconverter.Tests
{
	public class ValidatorTests
	{
		/// <summary>
		/// Baseline that must pass: its password has 9 characters and does not contain the user
		/// name admin, and the menu's RoomID points at the one room.
		/// </summary>
		private const string Valid = @"<Project>
<Design UseDesign=""Standard"" />
<User ID=""1"" Name=""admin"" Caption=""Admin"" Password=""Kx7#pq2m!"" UserGroup=""1"" UserType=""Admin"" />
<Template />
<Floor ID=""1"" />
<Room ID=""1"" FloorID=""1"" />
<Device ID=""1"" />
<Menu ID=""1"" List=""ROOM"" RoomID=""1"" Icon=""a.png"" />
</Project>";

		/// <summary>
		/// Options are placed after the file name. The plug-in file name 0-9_7.xml is Parent_ID.xml
		/// for plug-in 0-9 and instance 7.
		/// </summary>
		private static (int exit, string log) Run(string project, string pluginFile = null, params string[] options)
		{
			var dir = Directory.CreateTempSubdirectory().FullName;
			var file = Path.Combine(dir, "project.xml");
			File.WriteAllText(file, project);
			if (pluginFile != null)
			{
				File.WriteAllText(Path.Combine(dir, "0-9_7.xml"), pluginFile);
			}
			// Output is restored in finally, so a throwing Main does not leave later tests writing
			// into this run's buffer.
			var stdout = Console.Out;
			var log = new StringWriter();
			Console.SetOut(log);
			try
			{
				return (Program.Main(options.Prepend(file).ToArray()), log.ToString());
			}
			finally
			{
				Console.SetOut(stdout);
			}
		}

		[Fact]
		public void ValidProjectPasses()
		{
			var (exit, log) = Run(Valid);
			Assert.Equal(0, exit);
			// Splitting on newline keeps a carriage return at the end of each line on Windows;
			// Trim removes it before the last line is compared.
			Assert.Equal("Validation OK", log.Trim().Split('\n').Last().Trim());
		}

		[Fact]
		public void ShippedExamplePasses()
		{
			// The relative path is resolved from the test run's current directory.
			Assert.Equal(0, Program.Main(new[] { Path.Combine("example", "project.xml") }));
		}

		[Fact]
		public void WithoutFileNamePrintsUsage()
		{
			// With no file name, Main prints the usage line and returns 1.
			Assert.Equal(1, Program.Main(new string[0]));
		}

		/// <summary>
		/// Each row gives the text to find, its replacement, a substring the log must contain and
		/// the expected exit code. The log line and the exit code are checked separately: some rows
		/// pair a Fatal line with exit 0, and one pairs a Warning with exit 1. Replace changes
		/// every occurrence, and each find text appears once in Valid. Worked cases: "x" can't be
		/// converted to a long, so Load throws and Main logs kfxmlval; "abc" has 3 characters,
		/// under the minimum of 8; "x-admin-7" is long enough but contains the name admin.
		/// </summary>
		[Theory]
		// Q2: malformed file, value of the wrong kind
		[InlineData("</Project>", "<User", "Fatal kfxmlval", 1)]
		[InlineData("UserGroup=\"1\"", "UserGroup=\"x\"", "Fatal kfxmlval", 1)]
		// Q3: designs, default language
		[InlineData("UseDesign=\"Standard\"", "", "Fatal kfnodesign", 1)]
		[InlineData(null, "<Localization UseL10N=\"true\" DefaultLanguage=\"fr\" ProjectLanguages=\"de,en\" />", "Fatal kfMissingDefaultLanguage Localization", 1)]
		// Q4: users
		[InlineData("UserGroup=\"1\"", "UserGroup=\"61\"", "Fatal kfusergoor User 1", 1)]
		[InlineData(null, "<User ID=\"2\" Name=\"admin\" Caption=\"B\" Password=\"Tz4$wr9n\" UserGroup=\"1\" />", "Fatal kfmultipleloginname User 2", 1)]
		[InlineData(null, "<User ID=\"2\" Name=\"b\" Caption=\"Admin\" Password=\"Tz4$wr9n\" UserGroup=\"1\" />", "Warning kfmultipleusername User 2", 0)]
		[InlineData("Name=\"admin\"", "Name=\"ädmin\"", "Fatal kfuserchar User 1", 1)]
		[InlineData("UserType=\"Admin\"", "UserType=\"System\"", "Fatal kfnosystemuser", 1)]
		[InlineData(null, "<User ID=\"2\" Name=\"b\" Caption=\"B\" Password=\"Tz4$wr9n\" UserGroup=\"2\" />", "Warning kfnogroupadmin", 0)]
		[InlineData("Password=\"Kx7#pq2m!\"", "Password=\"abc\"", "Fatal kfpwdinvalid User 1", 1)]
		[InlineData("Password=\"Kx7#pq2m!\"", "Password=\"x-admin-7\"", "Fatal kfpwdinvalid User 1", 1)]
		// Q6: function keys, terminal shortcuts
		[InlineData(null, "<Usergroup ID=\"1\" Function2=\"3\" Function4=\"3\" />", "Warning kfsamefunktionkey Usergroup 1", 0)]
		[InlineData(null, "<Terminal Caption=\"Hall\" Shortcut2=\"4\" Shortcut3=\"4\" />", "Warning kfmultipleshortcut", 1)]
		[InlineData(null, "<Terminal Caption=\"Hall\" />", "Validation OK", 0)]
		// Q7: templates, floors, rooms
		[InlineData("<Template />", "", "Warning kwnotempl", 1)]
		[InlineData(null, "<Floor ID=\"1\" />", "Fatal kfdoubfloo Floor 1", 1)]
		[InlineData(null, "<Floor ID=\"2\" ParentID=\"9\" />", "Fatal kffloopar Floor 2", 1)]
		[InlineData(null, "<Floor ID=\"2\" ParentID=\"2\" />", "Fatal kfflooown Floor 2", 1)]
		[InlineData(null, "<Floor ID=\"2\" ParentID=\"1\" />", "Fatal kfflooroom Floor 1", 0)]
		[InlineData(null, "<Room ID=\"1\" FloorID=\"1\" />", "Fatal kfdoubroom Room 1", 1)]
		[InlineData(null, "<Room ID=\"2\" FloorID=\"9\" />", "Fatal kfroompar Room 2", 1)]
		// Q8: devices, functions
		[InlineData("<Device ID=\"1\" />", "<Device ID=\"1\"><Slot ID=\"1\" Required=\"true\" /></Device>", "Fatal kwslotcon Device 1", 1)]
		[InlineData("<Device ID=\"1\" />", "<Device ID=\"1\"><Slot ID=\"1\" Required=\"false\" /></Device>", "Validation OK", 0)]
		[InlineData("<Device ID=\"1\" />", "<Device ID=\"1\"><Parameter ID=\"1\" Type=\"Integer\" MinValue=\"0\" MaxValue=\"10\" Value=\"11\" /></Device>", "Warning kwparamvalueminmax Device 1", 0)]
		[InlineData("<Device ID=\"1\" />", "<Device ID=\"1\" HasTimer=\"true\" />", "Fatal kfdevtim Device 1", 1)]
		[InlineData(null, "<Function ID=\"1\" Caption=\"Light\"><FunctionDevice ID=\"1\" DeviceID=\"9\" /></Function>", "Fatal kffundevnf", 1)]
		// Q9: menus
		[InlineData("RoomID=\"1\"", "RoomID=\"9\"", "Fatal kfmenuroom Menu 1", 1)]
		[InlineData("List=\"ROOM\"", "List=\"FLOOR\" FloorID=\"9\"", "Fatal kfmenufloor Menu 1", 1)]
		[InlineData("List=\"ROOM\"", "List=\"FUNCTION\" FunctionID=\"9\"", "Fatal kfmenufunc Menu 1", 1)]
		[InlineData("List=\"ROOM\"", "List=\"APPURL\" Url0=\"no url\"", "Warning kwinvalidappurl Menu 1", 0)]
		[InlineData("RoomID=\"1\"", "RoomID=\"1\" StateType=\"VALUEBASED\"", "Fatal kf_co_not_assigned Menu 1", 1)]
		[InlineData("RoomID=\"1\"", "RoomID=\"1\" StateType=\"LED_TWOOBJ_OR\" COState=\"5\"", "Fatal kf_co_not_assigned Menu 1", 1)]
		[InlineData("RoomID=\"1\"", "RoomID=\"1\" SecondAction=\"FUNCTION\" SecondFunction=\"9\"", "Fatal kfmenufunc Menu 1", 1)]
		[InlineData("RoomID=\"1\"", "RoomID=\"1\" SecondAction=\"MOMENTARY_CO\"", "Fatal kf_co_not_assigned Menu 1", 1)]
		[InlineData("RoomID=\"1\"", "RoomID=\"1\" SecondUsePin=\"true\"", "Fatal kf_co_not_assigned Menu 1", 1)]
		[InlineData("Icon=\"a.png\"", "", "Fatal kfmenusymnf Menu 1", 1)]
		[InlineData("RoomID=\"1\"", "RoomID=\"1\" UrlMode=\"CUSTOM\"", "Fatal kfbrowsempty Menu 1", 0)]
		// Q11: MyTouch buttons, browsers
		[InlineData(null, "<MyTouch><MyTouchButton ID=\"3\" /></MyTouch>", "Fatal kfmytosymnf MyTouchButton 3", 1)]
		[InlineData(null, "<MyTouch><MyTouchButton ID=\"3\" Icon=\"a\" UrlMode=\"CUSTOM\" /></MyTouch>", "Fatal kfbrowsempty MyTouchButton 3", 0)]
		[InlineData(null, "<Browser ID=\"3\" UrlMode=\"1\" />", "Fatal kfbrowsempty Browser 3", 0)]
		// Q12: IE in a used group's browser, in a menu button of a group without a browser
		[InlineData(null, "<Usergroup ID=\"1\" Browser=\"3\" /><Browser ID=\"3\" UseIE=\"true\" />", "Warning wBrowserDeprecated Usergroup 1", 0)]
		[InlineData("Icon=\"a.png\" />", "Icon=\"a.png\" UrlMode=\"CUSTOM\" Url0=\"http://localhost/\" UserGroups=\"1\" /><Usergroup ID=\"1\" />", "Warning wBrowserDeprecated Menu 1", 0)]
		public void RuleIsReported(string find, string replace, string expected, int exitCode)
		{
			// Without find, replace is added to the project.
			var (exit, log) = Run(find == null ? Valid.Replace("</Project>", replace + "</Project>") : Valid.Replace(find, replace));
			// The log is matched by substring, so a row still passes when other lines are also
			// logged.
			Assert.Contains(expected, log);
			Assert.Equal(exitCode, exit);
		}

		[Fact]
		public void PasswordPolicyCanBeIgnored()
		{
			// The flag follows the file name, because Run appends options after it.
			var (exit, log) = Run(Valid.Replace("Password=\"Kx7#pq2m!\"", "Password=\"abc\""), null, "--ignore-password-policy");
			Assert.Contains("Info kfpwdinvalid User 1", log);
			Assert.Equal(0, exit);
		}

		[Fact]
		public void PluginInstancesOverCountNameTheirGroups()
		{
			// Instance 1 is in groups 1 and 3, instance 2 in group 3: only group 3 holds two.
			var log = Run(Valid.Replace("</Project>", "<Plugin ID=\"0-9\" InstanceCount=\"1\"><PluginInstance ID=\"1\" UserGroups=\"5\" /><PluginInstance ID=\"2\" UserGroups=\"4\" /></Plugin></Project>")).log;
			// UserGroups 5 is binary 101 (bits 0 and 2) and 4 is binary 100 (bit 2). With
			// InstanceCount 1, group 3's two instances exceed the limit, so both instances are
			// reported and the first such line ends with the group in brackets.
			Assert.Contains("Fatal kfmaxplug Plugin 1", log);
			Assert.Contains("Fatal kfmaxplug Plugin 2", log);
			Assert.EndsWith("[3]", log.Split('\n').First(l => l.Contains("kfmaxplug")).Trim());
		}

		[Fact]
		public void MenuPluginUsingIEIsReportedFromItsInstanceFile()
		{
			// Plug-in 0-9 with instance 7 matches the file name Run writes, so the instance file
			// is found in the project's folder.
			var project = Valid.Replace("</Project>", "<Plugin ID=\"0-9\"><PluginInstance ID=\"7\" /></Plugin></Project>");
			var instanceFile = "<plugin><settings starturl=\"http://localhost/\" use_ie=\"true\" /></plugin>";
			Assert.Contains("Warning wBrowserDeprecated Plugin 7", Run(project, instanceFile).log);
			var elsewhere = Directory.CreateTempSubdirectory().FullName;
			// Pointing --plugins at another, empty folder means the instance file is not found
			// there, and no warning follows.
			Assert.DoesNotContain("wBrowserDeprecated", Run(project, instanceFile, "--plugins", elsewhere).log);
		}
	}
}
