// Stand-in for the HS client framework, the host that loads the plug-ins and can't be had here:
// the plug-in interface, and the host's services that a plug-in calls, in their plainest form.
using System;
using System.Windows;
using System.Windows.Controls;
using CefSharp.Wpf;

namespace hs_client_framework
{
	/// <summary>
	/// What the host calls on a plug-in.
	/// </summary>
	public interface IQuadContent
	{
		void init(int id, string title);
		void onBroadcast(string msg, string value);
		void onAbortAction();
		void onHaltPlugin();
		void clear();
		void onSetConfigState(bool state);
		void onDesignData(byte[] data);
		void onProjectData(byte[] data);
		void onUserDefData(byte[] data);
		void run(Canvas display);
		void show(int pos);
	}

	public class CQuadEnvironment
	{
		public delegate void DelegateOnForegroundChanged(bool isFront);

		public static CQuadEnvironment _item = new CQuadEnvironment();

		private DelegateOnForegroundChanged foregroundChanged;

		public void sendBroadcast(string msg, string value)
		{
			Console.WriteLine("broadcast " + msg + ": " + value);
		}

		/// <summary>
		/// The host calls each registered handler when its page comes to the front or goes back.
		/// </summary>
		public void registerForegroundChange(DelegateOnForegroundChanged handler)
		{
			foregroundChanged += handler;
		}
	}

	public static class CLog
	{
		public static void logError(string source, Exception ex)
		{
			Console.WriteLine(source + ": " + ex);
		}
	}
}

namespace hs_client_framework.Browser
{
	public sealed class CefBrowserFactory
	{
		public static CefBrowserFactory Instance { get; } = new CefBrowserFactory();

		public ChromiumWebBrowser GetNewBrowser()
		{
			return new ChromiumWebBrowser();
		}
	}
}

namespace hs_client_framework.UI.Extension
{
	public static class UIElementExtension
	{
		/// <summary>
		/// Sets the element's position on its canvas.
		/// </summary>
		public static void Left(this UIElement element, double left)
		{
			Canvas.SetLeft(element, left);
		}

		public static void Top(this UIElement element, double top)
		{
			Canvas.SetTop(element, top);
		}

		/// <summary>
		/// Sets the named property where the object has one.
		/// </summary>
		public static void SetProperty(this object target, string name, object value)
		{
			target.GetType().GetProperty(name)?.SetValue(target, value);
		}
	}
}
