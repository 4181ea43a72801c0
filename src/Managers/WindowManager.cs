/*
 * Keeps a set of tabs, each showing one current window, and moves between windows and tabs for the
 * keyboard actions it implements. Tabs and WayPoints are parallel lists indexed by ActiveTab. A
 * tab's window links back through Parent, and its waypoint stack holds windows to return to ahead
 * of that chain. SetActiveWindowInCurrentTab creates the first tab, and the tab methods insert,
 * remove and switch tabs, then activate the window they land on. GetContextualActions offers each
 * action under the same conditions the action itself checks.
 */
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Actions;
using reddit_for_blind.Interfaces.Managers;
using reddit_for_blind.Models;
using reddit_for_blind.Windows;
using Reddit;
using System;
using System.Collections.Generic;

namespace reddit_for_blind.Managers
{
	public class WindowManager :
		IWindowManager,
		IActionInvokable,
		IActionCancel,
		IActionTabManagement,
		IActionCloseTab,
		IActionNewTab,
		IContextualActions
	{
		public RedditClient Reddit { get; set; }

		private List<Window> Tabs { get; set; }
		private List<Stack<Window>> WayPoints { get; set; }
		/// <summary>
		/// Every assignment records the previous index in LastActiveTab, which CloseTab uses to
		/// return to the tab visited before the closed one.
		/// </summary>
		private int ActiveTab
		{
			get => _ActiveTab;
			set
			{
				LastActiveTab = ActiveTab;
				_ActiveTab = value;
			}
		}
		/// <summary>
		/// -1 means no tab exists yet, and the first SetActiveWindowInCurrentTab sets it to 0.
		/// </summary>
		private int _ActiveTab = -1;
		private int LastActiveTab = -1;

		public Window ActiveWindow => Tabs.Count == 0 ? null : Tabs[ActiveTab];
		public Stack<Window> ActiveWayPoints => Tabs.Count == 0 ? null : WayPoints[ActiveTab];

		public Func<Window> CreateNewTab { get; set; }

		public WindowManager()
		{
			Tabs = new List<Window>(10);
			WayPoints = new List<Stack<Window>>(10);
		}

		/// <summary>
		/// Walks from the active window up the Parent chain until test matches, then makes that
		/// window current without adding a waypoint. A waypoint on top of the stack that equals the
		/// window being visited is popped on the way, so rewinding past it drops it. If nothing
		/// matches, the popped waypoints are pushed back in their original order and false is
		/// returned.
		/// </summary>
		public bool RewindTo(Predicate<Window> test, bool activate = true)
		{
			var window = ActiveWindow;
			var toRewind = new Stack<Window>();
			while (window != null)
			{
				if (ActiveWayPoints.Count > 0 && ActiveWayPoints.Peek() == window)
				{
					toRewind.Push(ActiveWayPoints.Pop());
				}
				if (test(window))
				{
					SetActiveWindowInCurrentTab(window, activateWindow: activate);
					return true;
				}
				else
				{
					window = window.Parent;
				}
			}
			while (toRewind.Count > 0)
			{
				var tmp = toRewind.Pop();
				ActiveWayPoints.Push(tmp);
			}
			return false;
		}

		public bool IsWindowActive(Window window)
		{
			return ActiveWindow == window;
		}

		/// <summary>
		/// The first call creates tab 0 with an empty waypoint stack, and later calls replace the
		/// active tab's window. With setCurrentWindowAsWayPoint the replaced window is pushed so
		/// Cancel can return to it.
		/// </summary>
		public void SetActiveWindowInCurrentTab(Window window, bool setCurrentWindowAsWayPoint = false, bool activateWindow = true)
		{
			var oldWindow = ActiveWindow;
			if (Tabs.Count == 0)
			{
				Tabs.Add(window);
				WayPoints.Add(new Stack<Window>());
				ActiveTab = 0;
			}
			else
			{
				Tabs[ActiveTab] = window;
			}

			if (setCurrentWindowAsWayPoint && oldWindow != null)
			{
				ActiveWayPoints.Push(oldWindow);
			}

			if (activateWindow)
			{
				ActiveWindow.Activate();
			}
		}

		public void SetRedditAPI(RedditClient client)
		{
			Reddit = client;
			// Sets the client on each tab's window and on every window up its Parent chain.
			foreach (var tab in Tabs)
			{
				var tabWindow = tab;
				while (tabWindow != null)
				{
					tabWindow.Reddit = client;
					tabWindow = tabWindow.Parent;
				}
			}
		}

		/// <summary>
		/// A pending waypoint wins over the parent, which is used only when the stack is empty.
		/// Returns false when there is no window, or when a root window has no waypoints.
		/// </summary>
		public bool Cancel()
		{
			if (ActiveWindow == null ||
				(ActiveWindow.Parent == null && ActiveWayPoints.Count == 0)
			)
			{
				return false;
			}

			if (ActiveWayPoints.Count == 0)
			{
				SetActiveWindowInCurrentTab(ActiveWindow.Parent, activateWindow: true);
				return true;
			}

			return GoToLastWayPoint();
		}

		public bool GoToLastWayPoint(bool activateWayPoint = true)
		{
			if (ActiveWayPoints == null || ActiveWayPoints.Count == 0)
			{
				return false;
			}

			var wayPoint = ActiveWayPoints.Pop();
			SetActiveWindowInCurrentTab(wayPoint, activateWindow: activateWayPoint);
			return true;
		}

		/// <summary>
		/// Clamps to 0 through Tabs.Count - 1, so with 3 tabs, 5 gives 2 and -1 gives 0.
		/// </summary>
		public int WithinTabsBounds(int num)
		{
			if (num < 0)
			{
				return 0;
			}

			if (num >= Tabs.Count)
			{
				return Tabs.Count - 1;
			}

			return num;
		}

		/// <summary>
		/// The new tab is inserted just after the active one, so with tabs 0 to 2 and tab 1 active,
		/// it lands at index 2 and becomes active.
		/// </summary>
		public bool NewTab()
		{
			if (CreateNewTab == null)
			{
				return true;
			}

			// For the invariant that tabs.Count == weyPoints.Count
			Tabs.Insert(ActiveTab + 1, CreateNewTab());
			WayPoints.Insert(ActiveTab + 1, new Stack<Window>());
			this.ActiveTab += 1;
			ActiveWindow.Activate();
			return true;
		}

		public bool CloseTab()
		{
			if (Tabs.Count <= 1)
			{
				return false;
			}

			// For the invariant that tabs.Count == weyPoints.Count
			Tabs.RemoveAt(ActiveTab);
			WayPoints.RemoveAt(ActiveTab);

			// Removing an index below LastActiveTab shifts that tab left. With tabs 0 to 3, tab 1
			// active and LastActiveTab 3, tab 3 becomes index 2 and is activated.
			if (LastActiveTab != -1)
			{
				if (ActiveTab < LastActiveTab)
				{
					LastActiveTab--;
				}
				ActiveTab = WithinTabsBounds(LastActiveTab);
			}
			ActiveWindow.Activate();
			return true;
		}

		public bool GoToTab(int tab)
		{
			// tab is 1-based, matching the "Go to tab N" menu labels, so GoToTab(1) selects index
			// 0.
			var tabNumber = tab - 1;
			if (Tabs.Count <= 1 || tabNumber == ActiveTab || tabNumber >= Tabs.Count)
			{
				return false;
			}

			this.ActiveTab = tabNumber;
			ActiveWindow.Activate();
			return true;
		}

		public bool NextTabWithCycle()
		{
			if (Tabs.Count <= 1)
			{
				return false;
			}

			if (ActiveTab == Tabs.Count - 1)
			{
				this.ActiveTab = 0;
			}
			else
			{
				this.ActiveTab += 1;
			}
			ActiveWindow.Activate();
			return true;
		}

		public bool PreviousTabWithCycle()
		{
			if (Tabs.Count <= 1)
			{
				return false;
			}

			if (ActiveTab == 0)
			{
				this.ActiveTab = Tabs.Count - 1;
			}
			else
			{
				this.ActiveTab -= 1;
			}
			ActiveWindow.Activate();
			return true;
		}

		public bool NextTabWithoutCycle()
		{
			if (Tabs.Count <= 1 || ActiveTab >= Tabs.Count - 1)
			{
				return false;
			}

			this.ActiveTab += 1;
			ActiveWindow.Activate();
			return true;
		}

		public bool PreviousTabWithoutCycle()
		{
			if (Tabs.Count <= 1 || ActiveTab <= 0)
			{
				return false;
			}

			this.ActiveTab -= 1;
			ActiveWindow.Activate();
			return true;
		}

		public IEnumerable<MenuItem> GetContextualActions()
		{
			if (CreateNewTab != null)
			{
				yield return new MenuItem("New tab")
				{
					Confirm = NewTab,
					Tag = ActionType.NewTab.ToString()
				};
			}

			if (Tabs.Count > 1)
			{
				yield return new MenuItem("Close tab")
				{
					Confirm = CloseTab,
					Tag = ActionType.CloseTab.ToString()
				};
			}

			if (ActiveWindow != null &&
				(ActiveWindow.Parent != null || ActiveWayPoints.Count != 0)
			)
			{
				yield return new MenuItem("Cancel")
				{
					Confirm = Cancel,
					Tag = ActionType.Cancel.ToString()
				};
			}

			for (var i = 0; i < Tabs.Count; i++)
			{
				if (i != ActiveTab)
				{
					// A for loop shares one variable across iterations, so the lambda captures
					// this copy to keep the index it was built for.
					var iCopy = i;
					yield return new MenuItem($"Go to tab {i + 1}")
					{
						Confirm = () => GoToTab(iCopy + 1),
						Tag = (ActionType.GoToTab1 + i).ToString()
					};
				}
			}

			if (Tabs.Count > 1)
			{
				yield return new MenuItem("Previous tab with cycle")
				{
					Confirm = PreviousTabWithCycle,
					Tag = ActionType.PreviousTabWithCycle.ToString()
				};
			}

			if (Tabs.Count > 1)
			{
				yield return new MenuItem("Next tab with cycle")
				{
					Confirm = NextTabWithCycle,
					Tag = ActionType.NextTabWithCycle.ToString()
				};
			}

			if (Tabs.Count > 1 && ActiveTab > 0)
			{
				yield return new MenuItem("Previous tab without cycle")
				{
					Confirm = PreviousTabWithoutCycle,
					Tag = ActionType.PreviousTabWithoutCycle.ToString()
				};
			}

			if (Tabs.Count > 1 && ActiveTab < Tabs.Count - 1)
			{
				yield return new MenuItem("Next tab without cycle")
				{
					Confirm = NextTabWithoutCycle,
					Tag = ActionType.NextTabWithoutCycle.ToString()
				};
			}
		}
	}
}
