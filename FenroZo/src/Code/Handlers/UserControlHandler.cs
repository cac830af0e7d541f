/*
 * Shows one named WPF UserControl at a time in a slot of a Grid, after the children present at
 * construction, and sets the window to a base height plus that control's height. LoadControl
 * builds and registers controls, and the first one loaded becomes the main control. Show hands its
 * work to Helpers.Threaded.Add, waits on DragWaitHandle, raises OnMain or OnOther, and then swaps
 * the control and animates height and opacity through the dispatcher. Instance keeps the first
 * handler constructed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace FenroZo.Code.Handlers {
	public class UserControlHandler {
		public delegate UserControl EControl(UserControl Control);
		public delegate void ENone();
		public static UserControlHandler Instance;
		public event EControl OnCreate;
		public event ENone OnMain;
		public event ENone OnOther;
		/// <summary>
		/// Starts signalled in manual-reset mode, so Show proceeds until some code resets it and
		/// then blocks until it is set again.
		/// </summary>
		public EventWaitHandle DragWaitHandle = new EventWaitHandle(true, EventResetMode.ManualReset);
		private FenroZo.Windows.MainWindow Window;
		private Grid Container;
		private Dictionary<string, UserControl> UserControls = new Dictionary<string, UserControl>();
		/// <summary>
		/// The window height at construction. Every target height is this plus a panel's height.
		/// </summary>
		private double InitialHeight;
		/// <summary>
		/// The child count at construction, which is also the slot's index. With 2 children the
		/// slot is index 2.
		/// </summary>
		private int ElementCount;
		private readonly DoubleAnimation HeightAnim;
		private readonly DoubleAnimation OpacityAnim;
		private string MainControl;
		private string CurrentControl;
		public UserControlHandler(FenroZo.Windows.MainWindow Window, Grid Container) {
			Log.Add(DataTypes.LogType.Trace, "UserControlHandler::UserControlHandler()");
			if (Instance == null) { Instance = this; }
			this.Window = Window;
			this.Container = Container;
			InitialHeight = Window.Height;
			ElementCount = this.Container.Children.Count;
			HeightAnim = new DoubleAnimation() {
				Duration = new Duration(new TimeSpan(0, 0, 0, 0, 300)),
				FillBehavior = FillBehavior.HoldEnd
			};
			OpacityAnim = new DoubleAnimation() {
				Duration = new Duration(new TimeSpan(0, 0, 0, 0, 500)),
				FillBehavior = FillBehavior.HoldEnd
			};
		}
		/// <summary>
		/// A T that is not a UserControl fails at the cast, and a repeated Name makes
		/// Dictionary.Add throw. With several OnCreate subscribers, the control returned by the
		/// last one invoked is the one stored.
		/// </summary>
		public void LoadControl<T>(string Name) where T : new() {
			Log.Add(DataTypes.LogType.Trace, "UserControlHandler::LoadControl< !~Green~{0} >( !~Green~{1} )", typeof(T).Name, Name);
			UserControl NewUserControl = (UserControl)Activator.CreateInstance(typeof(T));
			if (OnCreate != null) {
				NewUserControl = OnCreate(NewUserControl);
			}
			UserControls.Add(Name, NewUserControl);
			if (MainControl == null) {
				MainControl = Name;
			}
		}
		public void Show(string Name, bool SkipAnimation = false) {
			Helpers.Threaded.Add(delegate {
				// Asking for the control already shown returns at once, so it isn't removed,
				// re-added or re-faded.
				if (CurrentControl != null) {
					if (CurrentControl == Name) {
						return;
					}
				}
				DragWaitHandle.WaitOne();

				Log.Add(DataTypes.LogType.Trace, "UserControlHandler::Show( !~Green~{0} , !~Green~{1} )", Name, SkipAnimation);
				CurrentControl = Name;
				if ((MainControl == Name) & (OnMain != null)) {
					OnMain.Invoke();
				} else if ((MainControl != Name) & (OnOther != null)) {
					OnOther.Invoke();
				}
				Window.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
					// The slot holds at most one extra child. With ElementCount 2, a count of 3
					// means a control is showing, and index 2 is removed before the new one is
					// added.
					if (Container.Children.Count == ElementCount + 1) {
						Container.Children.RemoveAt(ElementCount);
					}
					Container.Children.Add(UserControls[Name]);
				}));
				Container.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
					if (SkipAnimation) {
						// Example: a 200 base height and a panel Height of 150 give a window
						// height of 350. A panel with an unset, NaN Height makes the window height
						// NaN. The held height animation is removed first, or it would keep its
						// height over this one.
						Window.BeginAnimation(FrameworkElement.HeightProperty, null);
						Window.Height = InitialHeight + UserControls[Name].Height;
					} else {
						// Starting from the current height keeps the motion smooth even when an
						// earlier animation is still running. The duration is reset to 300 ms
						// because ReanimateTo may have changed it.
						HeightAnim.From = Window.Height;
						HeightAnim.To = InitialHeight + UserControls[Name].Height;
						HeightAnim.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 300));
						OpacityAnim.From = 0;
						OpacityAnim.To = 1;
						// The new control starts fully transparent and fades to 1 over
						// OpacityAnim's 500 ms.
						Container.Children[ElementCount].Opacity = 0;
						Container.Children[ElementCount].BeginAnimation(UIElement.OpacityProperty, OpacityAnim);
						Window.BeginAnimation(FrameworkElement.HeightProperty, HeightAnim);
					}
				}));
			});
		}
		/// <summary>
		/// Height is measured from the base height and Time is in milliseconds. ReanimateTo(120,
		/// 100) moves to InitialHeight + 120 over 0.1 s without changing which control is current.
		/// </summary>
		public void ReanimateTo(int Height, int Time = 100) {
			Container.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate {
				HeightAnim.From = Window.Height;
				HeightAnim.To = InitialHeight + Height;
				HeightAnim.Duration = new Duration(new TimeSpan(0, 0, 0, 0, Time));
				Window.BeginAnimation(FrameworkElement.HeightProperty, HeightAnim);
			}));
		}
		/// <summary>
		/// Changes only which name raises OnMain in later Show calls. The name is not checked
		/// against the loaded controls.
		/// </summary>
		public void SetMain(string Name) {
			Log.Add(DataTypes.LogType.Trace, "UserControlHandler::SetMain( !~Green~{0} )", Name);
			MainControl = Name;
		}
		public void ShowMain() {
			Log.Add(DataTypes.LogType.Trace, "UserControlHandler::ShowMain()");
			Show(MainControl);
		}
	}
}
