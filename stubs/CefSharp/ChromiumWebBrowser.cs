// Stand-in for CefSharp's WPF browser, which is not served here: it renders no page. It shows
// its Address as text and reports its main frame loaded once the Address is set or reloaded.
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CefSharp
{
	public sealed class Frame
	{
		public Frame(bool isMain)
		{
			IsMain = isMain;
		}

		public bool IsMain { get; }
	}

	public class FrameLoadEndEventArgs : EventArgs
	{
		public FrameLoadEndEventArgs(Frame frame)
		{
			Frame = frame;
		}

		public Frame Frame { get; }
	}
}

namespace CefSharp.Wpf
{
	public class ChromiumWebBrowser : ContentControl, IDisposable
	{
		private string address;

		public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

		public string Address
		{
			get { return address; }
			set
			{
				address = value;
				Content = value;
				Reload(false);
			}
		}

		/// <summary>
		/// Like a real load, the end is reported later, not inside the call.
		/// </summary>
		public void Reload(bool ignoreCache)
		{
			Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(new Frame(true)))));
		}

		public void Dispose()
		{
			FrameLoadEnd = null;
		}
	}
}
