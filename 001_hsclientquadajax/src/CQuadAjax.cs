using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Timers;
using System.IO;
using System.Xml;
using hs_client_framework;
using hs_client_framework.Browser;
using hs_client_framework.UI.Extension;
using CefSharp;
using CefSharp.Wpf;

namespace hs_client_quad_ajax
{
    /// <summary>
    /// Shows a web page inside a rectangle of the quad's display canvas. It uses either the WPF
    /// WebBrowser, hosted in browserCanvas, or a CefSharp Chromium browser, hosted in browserHost,
    /// and can reload it on a timer. The expected order is init, then onProjectData and
    /// onDesignData, then run, then show, because run and show read the settings those methods
    /// store.
    /// </summary>
    public sealed class CQuadAjax: IQuadContent
    {
        public int _id { get; set; }

        public string _title { get; set; }
        /// <summary>
        /// A start URL whose absolute path begins with this prefix turns timed refresh off, through
        /// isAjaxUri and noRefresh.
        /// </summary>
        private const string AjaxUriPath = "/opt/hsav-gira";
        /// <summary>
        /// Both bounds are in minutes, because CreateRefreshTimer multiplies by 60000. A configured
        /// value outside 5..720 is replaced by the maximum.
        /// </summary>
        private const short minimumRefreshInterval = 5; //  5 Min.
        private const short maximumRefreshInterval = 720; // 12 Std.
        /// <summary>
        /// Passed as the argument of WebBrowser.Refresh and Chromium Reload, for timed refreshes
        /// and for the RECONNECT broadcast.
        /// </summary>
        private const bool noCache = false;
        /// <summary>
        /// Minutes between reloads. After onProjectData it is -1 when no valid "refresh" or
        /// "reconnect" attribute was found, and then noRefresh is true and no timer is built.
        /// </summary>
        private int refreshInterval = maximumRefreshInterval;
        /// <summary>
        /// Default placement and size of the browser host. They are overwritten by the "display"
        /// element in onDesignData.
        /// </summary>
        private double displayTop = 40.0;
        private double displayWidth = 507.0;
        private double displayHeight = 273.0;


        /// <summary>
        /// Parent canvas supplied to run. show adds the browser host to it and clear removes the
        /// host again.
        /// </summary>
        private Canvas display;
        
        private Canvas browserCanvas;
        
        // CEF
        private Grid browserHost;

        private WebBrowser webBrowser;
        /// <summary>
        /// Created by CefBrowserFactory in the non-IE mode and placed inside browserHost.
        /// </summary>
        private ChromiumWebBrowser chromiumBrowser;

        private Uri uri;
      
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why OnRefresh goes
        /// through the host's Dispatcher.
        /// </summary>
        private Timer refreshTimer;

        /// <summary>
        /// Kept in a field so that DestructRefreshTimer detaches the same delegate instance it
        /// attached. It stays null when noRefresh was set before run.
        /// </summary>
        private ElapsedEventHandler refreshTimerEventHandler;

        /// <summary>
        /// Wraps Refresh so that OnRefresh can queue it on the UI thread with
        /// Dispatcher.BeginInvoke.
        /// </summary>
        private Action<bool> PageRefresh;

        // CEF
        private Action ShowPageAction;

        private bool noRefresh;

        /// <summary>
        /// onProjectData always resets this to false. While it is false, OnNavigating sets the
        /// WebBrowser's "Silent" property on each navigation.
        /// </summary>
        private bool verbose;
		
		/// <summary>
		/// Selects the WPF WebBrowser when true and Chromium otherwise. A missing or unparsable
		/// "use_ie" attribute leaves it false.
		/// </summary>
		private bool use_IE;

        /// <summary>
        /// ShowPageAction is bound here so that the Chromium FrameLoadEnd handler can later queue
        /// ShowBrowser on the dispatcher.
        /// </summary>
        public void init(int id, string title)
        {
            _id = id;
            _title = title;
            // CEF
            ShowPageAction = ShowBrowser;
        }

        public void onBroadcast(string msg, string value)
        {
            // Only the RECONNECT value on channel "0-9" is handled. Only the WebBrowser is
            // reloaded here, but the "refreshed" reply on "1-100" is sent in either mode.
            if (msg == "0-9" && value == "RECONNECT")
            {
                try
                {
                    if (webBrowser != null) Refresh(noCache);
                    CQuadEnvironment._item.sendBroadcast("1-100", "0-9: refreshed");
                }
                catch
                {
                    CQuadEnvironment._item.sendBroadcast("1-100", "0-9: exception");
                }
            }
        }

        /// <summary>
        /// handled right before reading new configdata
        /// with abortAction the timerhook is usually stopped
        /// to avoid timer event handling while xml structures are refreshed
        /// </summary>
        public void onAbortAction()
        {
            // Stops timed refresh and disposes the browser but leaves the host element in display.
            // A later show adds a fresh host.
            if (refreshTimer != null) DestructRefreshTimer();
            StopBrowser();
        }
        
        /// <summary>
        /// destruct timerhook
        /// objects may be destroyed after call of haltPlugin
        /// so any event handling must be stopped here
        /// </summary>
        public void onHaltPlugin()
        {
            clear();
        }

        /// <summary>
        /// Tears down the timer before the host fields are nulled, because OnRefresh dereferences
        /// browserCanvas or browserHost. Exceptions are logged and not rethrown.
        /// </summary>
        public void clear()
        {
            try
            {
                if (refreshTimer != null) DestructRefreshTimer();
                StopBrowser();
                if (browserCanvas != null)
                {
                    display.Children.Remove(browserCanvas);
                    browserCanvas = null;
                }

                if (browserHost != null)
                {
                    display.Children.Remove(browserHost);
                    browserHost = null;
                }
            }
            catch (Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        private void CreateRefreshTimer()
        {
            // Minutes become milliseconds. For example, 5 gives 300000 ms and 720 gives 43200000
            // ms. AutoReset is not changed, so the timer keeps firing at that interval until it is
            // stopped.
            refreshTimer = new Timer(refreshInterval * 60000);
            refreshTimer.Elapsed += refreshTimerEventHandler;
            refreshTimer.Start();
        }

        private void DestructRefreshTimer()
        {
            refreshTimer.Stop();
            refreshTimer.Elapsed -= refreshTimerEventHandler;
            refreshTimer.Close();
            refreshTimer.Dispose();
            refreshTimer = null;
        }

        /// <summary>
        /// In IE mode a browser is created only when none exists. Chromium mode creates a new
        /// browser on every call. In both modes the page stays hidden until it has loaded, and
        /// ShowBrowser reveals it.
        /// </summary>
        private void RunBrowser()
        {
			if (use_IE)
			{
				if (webBrowser == null)
				{
					webBrowser = new WebBrowser();
					webBrowser.LoadCompleted += OnLoadCompleted;
					webBrowser.Navigating += OnNavigating;
					if (browserCanvas != null)
					{
						webBrowser.Width = browserCanvas.Width;
						webBrowser.Height = browserCanvas.Height;
						browserCanvas.Children.Add(webBrowser);
					}
					
					try
					{
						if (uri != null)
						{
							// The control is hidden while navigating. OnLoadCompleted calls
							// ShowBrowser once the document is loaded, so a half-built page is not
							// displayed.
							webBrowser.Visibility = Visibility.Hidden;
							webBrowser.Navigate(uri);
						}
					}
					catch (ObjectDisposedException ex)
					{
						CLog.logError(GetType().FullName, ex);
					}
					catch (InvalidOperationException ex)
					{
						CLog.logError(GetType().FullName, ex);
					}
					catch (System.Security.SecurityException ex)
					{
						CLog.logError(GetType().FullName, ex);
					}
					catch (Exception ex)
					{
						CLog.logError(GetType().FullName, ex);
					}
				}
			}
			else
			{
				chromiumBrowser = CefBrowserFactory.Instance.GetNewBrowser();
				// Unlike the IE branch, this branch needs uri to be set already. A null uri throws
				// here, and the exception ends up in show's catch.
				chromiumBrowser.Address = uri.AbsoluteUri;
				// FrameLoadEnd is raised off the UI thread, so the visibility change is queued on
				// browserHost's dispatcher. The check on the main frame keeps sub-frame loads from
				// revealing the page early.
				chromiumBrowser.FrameLoadEnd += delegate(Object sender, FrameLoadEndEventArgs args) {
					if (args.Frame.IsMain)
					{
						browserHost.Dispatcher.BeginInvoke(DispatcherPriority.Render, ShowPageAction);
					}
				};
				if (browserHost != null)
				{
					chromiumBrowser.Width = browserHost.Width;
					chromiumBrowser.Height = browserHost.Height;
					browserHost.Children.Add(chromiumBrowser);
					browserHost.Visibility = Visibility.Hidden;
				}
			}
        }

        private void StopBrowser()
        {
			if (webBrowser != null)
			{
				webBrowser.LoadCompleted -= OnLoadCompleted;
				webBrowser.Navigating -= OnNavigating;
				webBrowser.Dispose();
				webBrowser = null;
			}

			// The Chromium browser is disposed only while browserHost is still set. clear calls
			// this method before it nulls browserHost.
			if (browserHost != null && chromiumBrowser != null)
			{
				chromiumBrowser.Dispose();
				chromiumBrowser = null;
			}
        }

        /// <summary>
        /// Both fields are checked, so one method serves either mode. Exceptions from a disposed or
        /// unusable browser are logged instead of propagating onto the dispatcher.
        /// </summary>
        private void Refresh(bool noCache)
        {
            try
            {
                if (webBrowser != null) webBrowser.Refresh(noCache);
                if (chromiumBrowser != null) chromiumBrowser.Reload(noCache);
            }
            catch (ObjectDisposedException ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
            catch (InvalidOperationException ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

		public void onSetConfigState(bool state)
		{
		}

        /// <summary>
        /// MoveToContent stops on the root element and the following Read steps past it, so only
        /// descendant elements are examined. If several "display" elements appear, the last one
        /// wins.
        /// </summary>
        public void onDesignData(byte[] data)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(new MemoryStream(data)))
                {
                    reader.MoveToContent();
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                case "display":
                                    int val = 0;
                                    // A missing or non-numeric attribute keeps that dimension's
                                    // default.
                                    if (int.TryParse(reader.GetAttribute("left"), out val)) displayLeft = val;
                                    if (int.TryParse(reader.GetAttribute("top"), out val)) displayTop = val;
                                    if (int.TryParse(reader.GetAttribute("width"), out val)) displayWidth = val;
                                    if (int.TryParse(reader.GetAttribute("height"), out val)) displayHeight = val;
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        /// <summary>
        /// Only "settings" elements are read. An invalid or relative "starturl" makes new Uri
        /// throw, and the outer catch logs the exception, which leaves the remaining attributes of
        /// that element unapplied.
        /// </summary>
        public void onProjectData(byte[] data)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(new MemoryStream(data)))
                {
					reader.MoveToContent();
					while (reader.Read())
					{
					   if (reader.NodeType == XmlNodeType.Element)
					   {
						   switch (reader.Name)
						   {
							   case "settings":
									bool isAjaxUri = false;
									var uriStr = reader.GetAttribute("starturl");
									if (!string.IsNullOrEmpty(uriStr))
									{
										uri = new Uri(uriStr);
										isAjaxUri = uri.AbsolutePath.StartsWith(AjaxUriPath);
									}
									verbose = false;
									int val = -1;
									if (!int.TryParse(reader.GetAttribute("refresh"), out val))
									{
										// "reconnect" is read only when "refresh" is missing or
										// not a number; when neither parses, val is -1 again.
										if (!int.TryParse(reader.GetAttribute("reconnect"), out val)) val = -1;
									}
									if (val != -1)
									{
										// Only exactly -1 means "off". For example, refresh="30"
										// stays 30, refresh="3" or refresh="0" becomes 720, and
										// refresh="1000" becomes 720.
										if (val < minimumRefreshInterval || val > maximumRefreshInterval) val = maximumRefreshInterval;
									}
									refreshInterval = val;
									// Refresh is disabled for a start URL under AjaxUriPath or
									// when no interval was configured.
									noRefresh = isAjaxUri || val == -1;
                                    bool.TryParse(reader.GetAttribute("use_ie"), out use_IE);
                                    break;
                           }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        public void onUserDefData(byte[] data)
        {
        }

        /// <summary>
        /// The refresh handler is built only when noRefresh is already false, so onProjectData must
        /// run before this method for the refresh setting to take effect.
        /// </summary>
        public void run(Canvas display)
        {
            try
            {
                CQuadEnvironment._item.registerForegroundChange(new CQuadEnvironment.DelegateOnForegroundChanged(OnForegroundChanged));
                this.display = display;
                if (!noRefresh)
                {
                    PageRefresh = Refresh;
                    refreshTimerEventHandler = new ElapsedEventHandler(OnRefresh);
                }
            }
            catch (Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        /// <summary>
        /// Adds a new host at the configured position and size on every call, and then starts the
        /// browser. The timer is created only if none exists yet.
        /// </summary>
        public void show(int pos)
        {
            try
            {
				if (use_IE)
				{
					browserCanvas = new Canvas();
					browserCanvas.SetValue(Canvas.LeftProperty, displayLeft);
					browserCanvas.SetValue(Canvas.TopProperty, displayTop);
					browserCanvas.Width = displayWidth;
					browserCanvas.Height = displayHeight;
					display.Children.Add(browserCanvas);
				}
				else
				{
					browserHost = new Grid();
					browserHost.Left(displayLeft);
					browserHost.Top(displayTop);
					browserHost.Width = displayWidth;
					browserHost.Height = displayHeight;
					display.Children.Add(browserHost);
				}
				RunBrowser();

                // The guard keeps repeated show calls from creating more than one timer.
                if (!noRefresh && refreshTimer == null) CreateRefreshTimer();
            }
            catch (Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        /// <summary>
        /// Acts only when browserCanvas exists, that is, in IE mode. In the background the page is
        /// hidden and the timer paused. Coming back to the foreground shows the page, recreates the
        /// browser if it was disposed, and resumes or rebuilds the timer.
        /// </summary>
        private void OnForegroundChanged(bool isFront)
        {
            try
            {
                if (browserCanvas != null)
                {
                    if (isFront)
                    {
                        if (!browserCanvas.IsVisible)
                        {
                            browserCanvas.Visibility = Visibility.Visible;
                            if (webBrowser == null) RunBrowser();

                            if (!noRefresh)
                            {
                                if (refreshTimer == null)
                                    CreateRefreshTimer();
                                else
                                    refreshTimer.Start();
                            }
                        }
                    }
                    else
                    {
                        if (browserCanvas.IsVisible)
                        {
                            browserCanvas.Visibility = Visibility.Hidden;
                            if (refreshTimer != null) refreshTimer.Stop();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CLog.logError(GetType().FullName, ex);
            }
        }

        /// <summary>
        /// Left offset of the browser host. It stays 0 unless a "display" element supplies a
        /// numeric "left" attribute.
        /// </summary>
        private double displayLeft;

        private void OnLoadCompleted(Object sender, NavigationEventArgs args)
        {
            ShowBrowser();
        }

        /// <summary>
        /// Runs on the UI thread, either directly from LoadCompleted or queued by the Chromium
        /// FrameLoadEnd handler.
        /// </summary>
        private void ShowBrowser()
        {
			if (use_IE)
			{
				webBrowser.Visibility = Visibility.Visible;
			}
			else
			{
				browserHost.Visibility = Visibility.Visible;
			}
        }

        private void OnNavigating(Object sender, NavigatingCancelEventArgs args)
        {
            if (!verbose)
            {
                if (sender is WebBrowser)
                {
                    ((WebBrowser)sender).SetProperty("Silent", true);
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread and queues PageRefresh with noCache on the UI dispatcher of
        /// whichever host the current mode uses.
        /// </summary>
        private void OnRefresh(Object source, ElapsedEventArgs args)
        {
			if (use_IE)
			{
				browserCanvas.Dispatcher.BeginInvoke(DispatcherPriority.Render, PageRefresh, noCache);
			}
			else
			{
				browserHost.Dispatcher.BeginInvoke(DispatcherPriority.Render, PageRefresh, noCache);
			}
        }
        
    }
}
