// Example host: does the HS client's part for the Ajax page plug-in and no more. A window with a
// canvas; the plug-in gets its id and title, design and project data, then run and show.
// Start URL: the first argument, else http://localhost/. Windows only.
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using hs_client_quad_ajax;

namespace QuadAjaxHost
{
	internal static class Program
	{
		[STAThread]
		private static void Main(string[] args)
		{
			var canvas = new Canvas();
			var window = new Window { Title = "Ajax page", Width = 540, Height = 360, Content = canvas };
			var plugin = new CQuadAjax();
			plugin.init(1, "Ajax page");
			plugin.onDesignData(Encoding.UTF8.GetBytes("<design><display left=\"10\" top=\"40\" width=\"507\" height=\"273\"/></design>"));
			plugin.onProjectData(Encoding.UTF8.GetBytes("<project><settings starturl=\"" + (args.Length > 0 ? args[0] : "http://localhost/") + "\" refresh=\"5\" use_ie=\"false\"/></project>"));
			plugin.run(canvas);
			plugin.show(0);
			new Application().Run(window);
		}
	}
}
