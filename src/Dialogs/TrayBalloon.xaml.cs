/*
 * Shows a small notification window near the taskbar that reports an update state and can ask
 * another running window to open the update manager. The constructor sets text direction and
 * defers placement to SourceInitialized. Clicking the link or the close button starts the
 * "Storyboard2" resource. closeStoryBoard_Completed then closes the window and, only when the link
 * was clicked and AllowShowUpdateManager is true, posts MSG to the first window found by class
 * name. Handler exceptions are shown in a message box rather than propagated.
 */
using System;
using System.Windows;
using System.Windows.Media;
using QuadaRo.Update.Interops;
using System.Windows.Media.Animation;
using System.Threading;
using QuadaRo.Update.Utils;
using QuadaRo.Update.Enums;

namespace QuadaRo.Update.Dialogs
{
    /// <summary>
    /// Interaction logic for TrayBalloon.xaml
    /// </summary>
    public partial class TrayBalloon
	{
		
		public TrayBalloon()
		{
			InitializeComponent();
			// Init Language
			if (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower() == "ar")
			{
				FlowDirection = System.Windows.FlowDirection.RightToLeft;
			}
			// Placement waits for SourceInitialized, after InitializeComponent has applied the
			// XAML size that the position math reads.
			SourceInitialized += TrayBalloon_SourceInitialized;

			closeStoryBoardCompleted = false;
			showUpdateManager = false;
			AllowShowUpdateManager = true;
		}

		/// <summary>
		/// Set once closeStoryBoard_Completed runs, so later clicks do not restart the storyboard
		/// on a closed window.
		/// </summary>
		bool closeStoryBoardCompleted;
		/// <summary>
		/// Records that the link, not the close button, began the closing, so completion knows to
		/// signal the update manager.
		/// </summary>
		bool showUpdateManager;

		public static readonly DependencyProperty BalloonTextProperty
			= DependencyProperty.Register("BalloonText", typeof(string), typeof(TrayBalloon), new FrameworkPropertyMetadata("Some default text"));
		public string BalloonText
		{
			get { return (string)GetValue(BalloonTextProperty); }
			set { SetValue(BalloonTextProperty, value); }
		}

		public static readonly DependencyProperty PathGradientStopBottomProperty
			= DependencyProperty.Register("PathGradientStopBottom", typeof(Color), typeof(TrayBalloon), new FrameworkPropertyMetadata(ColorProxy.TrayBalloonPathGradientStopBottom));
		public Color PathGradientStopBottom
		{
			get { return (Color)GetValue(PathGradientStopBottomProperty); }
			set { SetValue(PathGradientStopBottomProperty, value); }
		}

		public static readonly DependencyProperty PathGradientStopUpProperty
			= DependencyProperty.Register("PathGradientStopUp", typeof(Color), typeof(TrayBalloon), new FrameworkPropertyMetadata(ColorProxy.TrayBalloonPathGradientStopUp));
		public Color PathGradientStopUp
		{
			get { return (Color)GetValue(PathGradientStopUpProperty); }
			set { SetValue(PathGradientStopUpProperty, value); }
		}
		public static readonly DependencyProperty TrayBalloonTextBlockForegroundProperty
			= DependencyProperty.Register("TrayBalloonTextBlockForeground", typeof(Brush), typeof(TrayBalloon), new FrameworkPropertyMetadata(ColorProxy.TrayBalloonTextBlockForeground));
		public Brush TrayBalloonTextBlockForeground
		{
			get { return (Brush)GetValue(TrayBalloonTextBlockForegroundProperty); }
			set { SetValue(TrayBalloonTextBlockForegroundProperty, value); }
		}

		/// <summary>
		/// Write-only. Values other than Available and Downloaded leave BalloonText unchanged,
		/// which starts as "Some default text".
		/// </summary>
		public ReportedState TypeOfReport
		{
			set
			{
				switch (value)
				{
					case ReportedState.Available:
						BalloonText = Properties.UiStrings.available;
						break;
					case ReportedState.Downloaded:
						BalloonText = Properties.UiStrings.downloaded;
						break;
				}
			}
		}

		private void TrayBalloon_SourceInitialized(object sender, EventArgs e)
		{
			TaskBarEdge edge;
			RECT taskBarRect;
			bool taskBarAutoHide;
			PlatformInterop.GetTaskBarInfo(out edge, out taskBarRect, out taskBarAutoHide);
			double left;
			int top;
			// With a side or top taskbar the window is centred at the bottom of the primary
			// screen. Otherwise it is centred over the taskbar and sits above it, or above its
			// bottom edge when auto-hide is on. Example: taskbar left 0, right 1920, top 1040,
			// Width 300, Height 100 gives left 810 and top 940.
			if (edge != TaskBarEdge.Bottom)
			{
				left = (SystemParameters.PrimaryScreenWidth - Width) / 2.0;
				top = (int)(SystemParameters.PrimaryScreenHeight - Height);
			}
			else
			{
				left = taskBarRect.left + (taskBarRect.right - taskBarRect.left - Width) / 2.0;
				top = (taskBarAutoHide ? taskBarRect.bottom : taskBarRect.top) - (int)Height;
			}
			// Both coordinates are shifted up and left by one pixel, so the example ends at 809,
			// 939.
			Left = (int)left - 1;
			Top = top - 1;
		}

		private void updateManager_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				// Set before the animation starts so the completion handler sees it.
				showUpdateManager = true;
				if (!closeStoryBoardCompleted)
				{
					Storyboard story2 = FindResource("Storyboard2") as Storyboard;
					if (story2 != null)
					{
						story2.Begin();
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(string.Format(Properties.UiStrings.ErrorPleaseReportAlphaMouseUp, ex.Message));
			}
		}

		private void textBlock_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			try
			{
				noticeTextLink.TextDecorations = TextDecorations.Underline;
			}
			catch (Exception ex)
			{
				MessageBox.Show(string.Format(Properties.UiStrings.ErrorPleaseReportAlphaMouseEnter, ex.Message));
			}
		}

		private void textBlock_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			try
			{
				noticeTextLink.TextDecorations = null;
			}
			catch (Exception ex)
			{
				MessageBox.Show(string.Format(Properties.UiStrings.ErrorPleaseReportAlphaMouseLeave, ex.Message));
			}
		}

		/// <summary>
		/// Message id posted to the target window; it is 0 unless a caller sets it.
		/// </summary>
		public uint MSG { get; set; }
		private void myCloseButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (!closeStoryBoardCompleted)
				{
					Storyboard story2 = FindResource("Storyboard2") as Storyboard;
					if (story2 != null)
					{
						story2.Begin();
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(string.Format(Properties.UiStrings.ErrorPleaseReportAlphaCloseButton, ex.Message));
			}
		}

		private void closeStoryBoard_Completed(object sender, EventArgs e)
		{
			try
			{
				closeStoryBoardCompleted = true;
				// The window closes before the message is posted, and the message is sent whether
				// or not the lookup finds anything.
				Close();
				if (showUpdateManager && AllowShowUpdateManager)
				{
					// The first class name is tried, then the second; if neither window exists
					// nothing is sent. PostMessage returns without waiting for the target.
					IntPtr result = NativeMethods.FindWindow("ORPLAT.EXE QUADARO", null);
					if (result != IntPtr.Zero)
					{
						NativeMethods.PostMessage(result, MSG, IntPtr.Zero, IntPtr.Zero);
					}
                    else
                    {
                        result = NativeMethods.FindWindow("ORPLATD.EXE QUADARO", null);
                        if (result != IntPtr.Zero)
                        {
                            NativeMethods.PostMessage(result, MSG, IntPtr.Zero, IntPtr.Zero);
                        }
                    }
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(string.Format(Properties.UiStrings.ErrorPleaseReportAlphaAnimation, ex.Message));
			}
		}
		/// <summary>
		/// Defaults to true in the constructor; false suppresses the message even after a link
		/// click.
		/// </summary>
		public bool AllowShowUpdateManager { get; set; }
	}
}
