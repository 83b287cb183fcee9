/*
 * Shows the projects reported by a CI server in a window and as a status icon in the tray. A
 * one-shot timer polls the server on a worker thread and swaps the result into the shared
 * projectList under a lock. It then blocks while the UI thread refreshes the visible list or tree
 * view and recolours the tray icon, and only then rearms itself. Closing the window is turned into
 * minimizing to the tray, unless an exit menu item or a session end has cleared ignoreClosed. In
 * that case the window placement is saved and the tray icon is hidden. Context menu items send
 * force or abort requests for the project that was clicked.
 */
namespace CI.Tray
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Interop;
	using System.Windows.Media;
	using CI.DAL;
	using CI.Tray.CISystem;
	using CI.Tray.Properties;
	using TF = System.Timers;
	using WF = System.Windows.Forms;
	using D = System.Drawing;

	public partial class ProjectsWindow : Window
	{
		/// <summary>
		/// One-shot poll timer. AutoReset is false, so timer_Elapsed restarts it only after a poll
		/// has finished, and a slow server call never overlaps the next poll.
		/// </summary>
		private TF.Timer timer;
		private WF.NotifyIcon notifyIcon = new WF.NotifyIcon();
		private D.Icon greenIcon;
		private D.Icon redIcon;
		private D.Icon yellowIcon;
		/// <summary>
		/// Set to false by the tray click and Show menu handlers while they change window state, so
		/// a second click arriving meanwhile is ignored.
		/// </summary>
		private volatile bool stateChangeAllowed = true;
		/// <summary>
		/// While true, the Closing handler cancels the close and minimizes instead. The exit menu
		/// items and session-end messages set it to false so the next Close really exits, and
		/// SC_CLOSE sets it back to true.
		/// </summary>
		private volatile bool ignoreClosed = true;
		/// <summary>
		/// Set on every StateChanged and after a settings change. SelectView returns without
		/// relaying out while it is false.
		/// </summary>
		private bool selectViewRequired = true;
		/// <summary>
		/// Latest server snapshot. It is written on the timer thread and read on the UI thread, and
		/// every access locks on this list object.
		/// </summary>
		private List<Project> projectList = new List<Project>();

		public ProjectsWindow()
		{
			InitializeComponent();
			LoadWindowPreferences();

			// A 100 ms first interval makes the first poll almost immediate. timer_Elapsed
			// replaces it with the configured interval.
			timer = new TF.Timer(100);
			timer.Elapsed += new TF.ElapsedEventHandler(timer_Elapsed);
			timer.AutoReset = false;
			timer.Start();

			using (System.IO.Stream iconStreamGreen = this.GetType().Assembly.GetManifestResourceStream("CI.Tray.Properties.statusGreen1.png"))
			{
				// Each tray icon is made by turning a bitmap decoded from an embedded PNG into an
				// icon handle.
				greenIcon = D.Icon.FromHandle(new D.Bitmap(iconStreamGreen).GetHicon());
			}
			using (System.IO.Stream iconStreamRed = this.GetType().Assembly.GetManifestResourceStream("CI.Tray.Properties.statusRed1.png"))
			{
				redIcon = D.Icon.FromHandle(new D.Bitmap(iconStreamRed).GetHicon());
			}
			using (System.IO.Stream iconStreamYellow = this.GetType().Assembly.GetManifestResourceStream("CI.Tray.Properties.statusYellow1.png"))
			{
				yellowIcon = D.Icon.FromHandle(new D.Bitmap(iconStreamYellow).GetHicon());
			}

			// Starts green until the first poll sets the real status.
			notifyIcon.Icon = greenIcon;
			notifyIcon.Text = ProjectWindow.title;
			notifyIcon.Visible = true;
			notifyIcon.ContextMenu = new WF.ContextMenu();
			notifyIcon.ContextMenu.MenuItems.Add(new WF.MenuItem(ProjectWindow.showContextMenuItem,
				(sender, e) =>
					{
						if (!stateChangeAllowed)
						{
							return;
						}

						stateChangeAllowed = false;

						if (!this.IsVisible)
						{
							this.Show();
							// Returns to the last non-minimized state that StateChanged recorded
							// (Normal or Maximized), not always Normal.
							this.WindowState = RestoreWindowState;
						}

						stateChangeAllowed = true;
					}));
			notifyIcon.ContextMenu.MenuItems.Add(new WF.MenuItem(ProjectWindow.exitContextMenuItem,
				(sender, e) =>
					{
						// Cleared before Close so the Closing handler lets this close through
						// instead of minimizing.
						ignoreClosed = false;
						Application.Current.MainWindow.Close();
					}));
			notifyIcon.MouseClick += new WF.MouseEventHandler(
				(sender, e) =>
					{
						// Only a left click toggles the window. Right clicks are left to the
						// context menu.
						if (e.Button != WF.MouseButtons.Left)
						{
							return;
						}

						if (!stateChangeAllowed)
						{
							return;
						}

						stateChangeAllowed = false;

						// A left click toggles the window: a shown window is minimized, and a
						// minimized or never shown one (started in the tray) is restored.
						if (this.IsVisible && this.WindowState != WindowState.Minimized)
						{
							this.WindowState = WindowState.Minimized;
						}
						else
						{
							this.Show();
							this.WindowState = RestoreWindowState;
						}

						stateChangeAllowed = true;
					});

			this.Loaded += new RoutedEventHandler(
				(sender, e) =>
					{
						// The message hook is added once the window handle exists, so WindowProc
						// can tell a session end from a title-bar close.
						IntPtr handle = new WindowInteropHelper(this).Handle;
						HwndSource source = HwndSource.FromHwnd(handle);
						source.AddHook(new HwndSourceHook(WindowProc));
					});
			this.Activated += new EventHandler(
				(sender, e) =>
				{
					// Reapplies the list/tree layout on each activation, subject to
					// selectViewRequired.
					this.SelectView();
				});
			this.Closing += new CancelEventHandler(
				(sender, e) =>
					{
						if (ignoreClosed)
						{
							e.Cancel = true;
							SynchronizationContext uiContext = new System.Windows.Threading.DispatcherSynchronizationContext(this.Dispatcher);

							// The minimize is posted to the dispatcher, so it runs after this
							// Closing handler returns, not inside it. StateChanged then collapses
							// the window, leaving only the tray icon.
							uiContext.Post(
								state => this.WindowState = WindowState.Minimized,
								null);
						}
						else
						{
							// A real exit saves placement and removes the tray icon before the
							// application closes.
							this.SaveWindowPreferences();
							notifyIcon.Visible = false;
						}
					});
			this.StateChanged += new EventHandler(
				(sender, e) =>
					{
						// Any state change makes the next SelectView reapply the layout.
						selectViewRequired = true;

						if (WindowState != System.Windows.WindowState.Minimized)
						{
							// Only non-minimized states are remembered, so restoring from the tray
							// gives Normal or Maximized. A minimize instead hides the window
							// through Collapsed.
							RestoreWindowState = WindowState;
						}
						else
						{
							this.Visibility = Visibility.Collapsed;
						}
					});
		}

		/// <summary>
		/// State the window returns to when shown from the tray. LoadWindowPreferences limits it to
		/// Normal or Maximized.
		/// </summary>
		private WindowState RestoreWindowState { get; set; }

		private void settingsMenuItem_Click(object sender, RoutedEventArgs e)
		{
			bool? result = new Settings { Owner = this }.ShowDialog();
			// Only an OK result (true) reconnects and relays out. A null or false result changes
			// nothing.
			if ((result.HasValue) && (result.Value))
			{
				// Force a disconnect to the server in case the values have been changed
				CISystemClient.Disconnect();
				this.selectViewRequired = true;
				this.SelectView();
			}
		}

		private void exitMenuItem_Click(object sender, RoutedEventArgs e)
		{
			ignoreClosed = false;
			Application.Current.MainWindow.Close();
		}

		private void Grid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// Right-clicking an element bound to a Project configures the menu items and stores
			// the project in each item's Tag for the click handlers. Anything else suppresses the
			// menu.
			FrameworkElement clickedElement = e.OriginalSource as FrameworkElement;

			if (clickedElement != null)
			{
				Project project = clickedElement.DataContext as Project;

				if (project != null)
				{
					e.Handled = false;

					// A queued or aborting project offers only abort. Any other status offers both
					// force options.
					if ((project.IntegrationStatus == "BuildQueued") || (project.IntegrationStatus == "Aborting"))
					{
						forceIntegrateMenuItem.Visibility = Visibility.Collapsed;
						forceIntegrateAllMenuItem.Visibility = Visibility.Collapsed;
						abortMenuItem.Visibility = Visibility.Visible;
						abortMenuItem.Header = string.Format(ProjectWindow.abortMenuItem, project.Name);
						abortMenuItem.Tag = project;
					}
					else
					{
						forceIntegrateMenuItem.Visibility = Visibility.Visible;
						forceIntegrateMenuItem.Header = string.Format(ProjectWindow.forceIntegrateMenuItem, project.Name);
						forceIntegrateMenuItem.Tag = project;
						forceIntegrateAllMenuItem.Visibility = Visibility.Visible;
						forceIntegrateAllMenuItem.Header = string.Format(ProjectWindow.forceIntegrateAllMenuItem, project.Name);
						forceIntegrateAllMenuItem.Tag = project;
						abortMenuItem.Visibility = Visibility.Collapsed;
					}

					return;
				}
			}

			// Setting Handled to true keeps the menu closed for empty space or elements not bound
			// to a Project.
			e.Handled = true;
		}

		private void forceIntegrateMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The project comes from the Tag set in Grid_ContextMenuOpening. Any exception
				// from the call is reported as one generic message box.
				CISystemClient.CISystemServerCall((client) => client.Integrate((((MenuItem)sender).Tag as Project).ProjectId, ForceType.Forced));
			}
			catch
			{
				MessageBox.Show("Error in server communication", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void forceIntegrateAllMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Same as a plain force, except that ForcedIncludingModificationSet is sent.
				CISystemClient.CISystemServerCall((client) => client.Integrate((((MenuItem)sender).Tag as Project).ProjectId, ForceType.ForcedIncludingModificationSet));
			}
			catch
			{
				MessageBox.Show("Error in server communication", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void abortMenuItem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Requests an abort for the tagged project. Failures get the same generic message
				// box.
				CISystemClient.CISystemServerCall((client) => client.AbortIntegration((((MenuItem)sender).Tag as Project).ProjectId));
			}
			catch
			{
				MessageBox.Show("Error in server communication", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			Project[] projects = null;

			try
			{
				// A failed call is swallowed and leaves projects null. The list is then cleared,
				// so the view empties and SetNotifyIcon finds no pending or error project and
				// shows green.
				CISystemClient.CISystemServerCall(client => projects = client.GetProjectList(Properties.Settings.Default.displayOnlyMainProjects));
			}
			catch
			{
			}

			// Contents are replaced under the lock so UI-thread readers never see a half-filled
			// list.
			lock (projectList)
			{
				projectList.Clear();

				if (projects != null)
				{
					projectList.AddRange(projects);
				}
			}

			try
			{
				SynchronizationContext uiContext = new System.Windows.Threading.DispatcherSynchronizationContext(this.Dispatcher);

				// Send blocks until the UI work is done, so the timer is not rearmed before the
				// view is refreshed. The view is skipped until the window has loaded, for example
				// when started in the tray, but the icon is still updated.
				uiContext.Send(
					state =>
					{
						if (this.IsLoaded)
						{
							this.UpdateView();
						}

						this.SetNotifyIcon();
					},
					null);
			}
			catch
			{
			}

			// The interval setting is in seconds, so 30 gives 30000 ms. It is read on every cycle,
			// so a changed setting applies from the next poll.
			this.timer.Interval = Properties.Settings.Default.updateInterval * 1000;
			this.timer.Start();
		}

		/// <summary>
		/// Gives one view's column all the star width and collapses the other to zero width, so
		/// only one view is visible. Then it refreshes that view.
		/// </summary>
		private void SelectView()
		{
			if (!this.selectViewRequired)
			{
				return;
			}

			if (Properties.Settings.Default.displayAsListBox)
			{
				treeViewColumn.Width = new GridLength(0);
				listViewColumn.Width = new GridLength(100, GridUnitType.Star);
			}
			else
			{
				treeViewColumn.Width = new GridLength(100, GridUnitType.Star);
				listViewColumn.Width = new GridLength(0);
			}

			this.UpdateView();
		}

		/// <summary>
		/// Only the currently visible view is rebuilt.
		/// </summary>
		private void UpdateView()
		{
			if (Properties.Settings.Default.displayAsListBox)
			{
				this.UpdateListView();
			}
			else
			{
				this.UpdateTreeView();
			}
		}

		private void SetNotifyIcon()
		{
			List<Project> displayList;

			lock (projectList)
			{
				// This doesn't include the icons because we want this to change when
				// either main projects or branches are pending/aborting/in error
				displayList = GetProjectListForDisplay(true);

				bool isPending = displayList
					.Where(p => ((p.IntegrationStatus == "BuildQueued") || (p.IntegrationStatus == "Aborting")))
					.FirstOrDefault() != null;
				bool isError = displayList
					.Where(p => (p.IntegrationStatus == "Error") || (p.IntegrationStatus == "FatalError") || (p.IntegrationStatus == "Exception"))
					.FirstOrDefault() != null;

				IntegrationStatusConverter converter = new IntegrationStatusConverter();

				// Pending takes precedence over error. With one project queued and another in
				// error, the icon is yellow and the tooltip shows the converted queued text.
				if (isPending)
				{
					notifyIcon.Icon = yellowIcon;
					notifyIcon.Text = string.Format(
						"{0}: {1}",
						ProjectWindow.title,
						converter.Convert("BuildQueued", null, null, null));
				}
				else if (isError)
				{
					notifyIcon.Icon = redIcon;
					notifyIcon.Text = string.Format(
						"{0}: {1}",
						ProjectWindow.title,
						converter.Convert("Error", null, null, null));
				}
				else
				{
					notifyIcon.Icon = greenIcon;
					notifyIcon.Text = ProjectWindow.title;
				}
			}
		}

		/// <summary>
		/// Depth-first: each branch is followed directly by its own sub-branches. A branch B with
		/// sub-branch C, then branch D, gives B, C, D.
		/// </summary>
		private void AddBranchesToList(Project project, List<Project> displayList)
		{
			foreach (Project branch in project.BranchList)
			{
				displayList.Add(branch);

				if (branch.BranchList.Count() != 0)
				{
					this.AddBranchesToList(branch, displayList);
				}
			}
		}

		/// <summary>
		/// Builds the display order: main projects by name, then other non-branch projects by name.
		/// When flatten and displayBranches are set, each group is followed by its branches. With
		/// mains A and E, where A has branch B, the result is A, E, B. Branches are reached only
		/// through BranchList, and the unflattened list omits them.
		/// </summary>
		private List<Project> GetProjectListForDisplay(bool flatten)
		{
			lock (projectList)
			{
				List<Project> displayList = new List<Project>();
				Project[] mainProjects = projectList
					.Where(p => p.IsMain)
					.OrderBy(p => p.Name)
					.ToArray();

				displayList.AddRange(mainProjects);

				if (Properties.Settings.Default.displayBranches)
				{
					if (flatten)
					{
						foreach (Project project in mainProjects)
						{
							this.AddBranchesToList(project, displayList);
						}
					}
				}

				if (!Properties.Settings.Default.displayOnlyMainProjects)
				{
					Project[] nonMainProjects = projectList
						.Where(p => (!p.IsMain) && (!p.IsBranch))
						.OrderBy(p => p.Name)
						.ToArray();

					displayList.AddRange(nonMainProjects);

					if (Properties.Settings.Default.displayBranches)
					{
						if (flatten)
						{
							foreach (Project project in nonMainProjects)
							{
								this.AddBranchesToList(project, displayList);
							}
						}
					}
				}

				return displayList;
			}
		}

		private void UpdateListView()
		{
			lock (projectList)
			{
				listView.BeginInit();
				try
				{
					int selectedIndex = listView.SelectedIndex;
					string selectedProject = selectedIndex != -1 ? (listView.SelectedItem as Project).Name : string.Empty;

					// Assumes the control's template root is a Decorator holding a ScrollViewer.
					// Offsets are kept only when there is something to scroll.
					Decorator border = VisualTreeHelper.GetChild(listView, 0) as Decorator;
					ScrollViewer scrollViewer = border.Child as ScrollViewer;
					double verticalOffset = scrollViewer.ScrollableHeight != 0 ? scrollViewer.VerticalOffset : 0;
					double horizontalOffset = scrollViewer.ScrollableWidth != 0 ? scrollViewer.HorizontalOffset : 0;

					// ItemsSource is set to null first so the control rebinds even if the new list
					// compares equal.
					listView.ItemsSource = null;
					listView.ItemsSource = GetProjectListForDisplay(true);

					scrollViewer.ScrollToVerticalOffset(verticalOffset);
					scrollViewer.ScrollToHorizontalOffset(horizontalOffset);

					// We need to do the following apparently due to refreshing the control causing a "post" to select the first item.
					// The call to begin/end init doesn't see to work
					if ((selectedIndex >= 0) && (selectedIndex < listView.Items.Count) &&
						 (selectedProject == (listView.Items[selectedIndex] as Project).Name))
					{
						// Selection is restored only when the same index still holds a project
						// with the same name. For example, if a new project sorts above it, the
						// names differ and the selection is left alone.
						listView.SelectedIndex = selectedIndex;
					}
				}
				catch
				{
				}
				finally
				{
					// In finally, so EndInit always pairs with BeginInit even when the refresh
					// throws.
					listView.EndInit();
				}
			}
		}

		/// <summary>
		/// Records the ProjectIds of expanded nodes, and returns the selected node's id through the
		/// ref. Only generated containers are visited, so items that were never realized are
		/// skipped.
		/// </summary>
		private void AddNodeToExpandedList(ItemsControl node, List<int> expandedList, ref int selectedProjectId)
		{
			for (int i = 0; i < node.Items.Count; i++)
			{
				// http://social.msdn.microsoft.com/Forums/es-ES/wpf/thread/2edb2d90-cd67-4181-9809-dfc67982fb6e
				TreeViewItem subNode = node.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;

				if (subNode != null)
				{
					int projectId = (node.Items[i] as Project).ProjectId;

					if (subNode.IsExpanded)
					{
						expandedList.Add(projectId);
					}
					if ((subNode.IsSelected))
					{
						selectedProjectId = projectId;
					}
					if (subNode.HasItems)
					{
						AddNodeToExpandedList(subNode, expandedList, ref selectedProjectId);
					}
				}
			}
		}

		/// <summary>
		/// Reapplies expansion and selection by ProjectId, which survives the new Project objects
		/// from a poll.
		/// </summary>
		private void ExpandNodeAgainstList(ItemsControl node, List<int> expandedList, int selectedProjectId)
		{
			for (int i = 0; i < node.Items.Count; i++)
			{
				TreeViewItem subNode = node.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;

				if (subNode != null)
				{
					int projectId = (node.Items[i] as Project).ProjectId;

					if (expandedList.Contains(projectId))
					{
						subNode.IsExpanded = true;
						// Forces the expanded node's child containers to be generated now, so the
						// recursion below can find them through ContainerFromIndex.
						subNode.UpdateLayout();
					}
					if (projectId == selectedProjectId)
					{
						subNode.IsSelected = true;
					}
					if (subNode.HasItems)
					{
						this.ExpandNodeAgainstList(subNode, expandedList, selectedProjectId);
					}
				}
			}
		}

		/// <summary>
		/// Captures expansion, selection and scroll position, rebinds to the unflattened list, and
		/// then restores them. Any exception abandons the refresh silently.
		/// </summary>
		private void UpdateTreeView()
		{
			List<int> expandedList ;
			int selectedProjectId = 0;

			lock (projectList)
			{
				try
				{
					expandedList = new List<int>();
					
					AddNodeToExpandedList(treeView, expandedList, ref selectedProjectId);

					Decorator border = VisualTreeHelper.GetChild(treeView, 0) as Decorator;
					ScrollViewer scrollViewer = border.Child as ScrollViewer;
					double verticalOffset = scrollViewer.ScrollableHeight != 0 ? scrollViewer.VerticalOffset : 0;
					double horizontalOffset = scrollViewer.ScrollableWidth != 0 ? scrollViewer.HorizontalOffset : 0;

					treeView.ItemsSource = null;
					treeView.ItemsSource = this.GetProjectListForDisplay(false);

					ExpandNodeAgainstList(treeView, expandedList, selectedProjectId);

					scrollViewer.ScrollToVerticalOffset(verticalOffset);
					scrollViewer.ScrollToHorizontalOffset(horizontalOffset);
				}
				catch
				{
				}
			}
		}

		private void LoadWindowPreferences()
		{
			var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);

			// A saved position is used only when it is not (0,0) and X and Y are below the working
			// area's width and height. A saved X of 2000 on a 1920-wide area keeps the default
			// position.
			if (((Properties.Settings.Default.MainWindowPosition.X != 0) || (Properties.Settings.Default.MainWindowPosition.Y != 0)) &&
				((Properties.Settings.Default.MainWindowPosition.X < screen.WorkingArea.Width) && (Properties.Settings.Default.MainWindowPosition.Y < screen.WorkingArea.Height)))
			{
				this.Left = Properties.Settings.Default.MainWindowPosition.X;
				this.Top = Properties.Settings.Default.MainWindowPosition.Y;
			}

			// A saved size is used only when both dimensions are nonzero and smaller than the
			// working area.
			if ((Properties.Settings.Default.MainWindowSize.Width != 0) && (Properties.Settings.Default.MainWindowSize.Height != 0) &&
				 (Properties.Settings.Default.MainWindowSize.Width < screen.WorkingArea.Width) && (Properties.Settings.Default.MainWindowSize.Height < screen.WorkingArea.Height))
			{
				this.Width = Properties.Settings.Default.MainWindowSize.Width;
				this.Height = Properties.Settings.Default.MainWindowSize.Height;
			}
	
			// A saved Minimized state leaves the window unshown, so the application starts in the
			// tray.
			if (Properties.Settings.Default.MainWindowState != System.Windows.WindowState.Minimized)
			{
				Show();
				this.WindowState = Properties.Settings.Default.MainWindowState;
			}

			this.RestoreWindowState = Properties.Settings.Default.RestoreWindowState;

			if (this.RestoreWindowState != WindowState.Normal && this.RestoreWindowState != WindowState.Maximized)
			{
				// Any other saved value, such as Minimized, falls back to Normal.
				this.RestoreWindowState = WindowState.Normal;
			}
		}

		private void SaveWindowPreferences()
		{
			// When minimized or maximized, Left, Top, Width and Height do not describe the normal
			// window, so RestoreBounds is saved instead.
			if ((WindowState == WindowState.Minimized) || (WindowState == WindowState.Maximized))
			{
				Properties.Settings.Default.MainWindowPosition = this.RestoreBounds.Location;
				Properties.Settings.Default.MainWindowSize = this.RestoreBounds.Size;
			}
			else
			{
				Properties.Settings.Default.MainWindowPosition = new System.Windows.Point(this.Left, this.Top);
				Properties.Settings.Default.MainWindowSize = new System.Windows.Size(this.Width, this.Height);
			}

			Properties.Settings.Default.MainWindowState = this.WindowState;
			Properties.Settings.Default.RestoreWindowState = this.RestoreWindowState;

			Properties.Settings.Default.Save();
		}

		/// <summary>
		/// Always returns zero and never sets handled, so every message still reaches WPF.
		/// </summary>
		private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			switch (msg)
			{
				case 0x0011: // WM_QUERYENDSESSION
				case 0x0016: // WM_ENDSESSION
					// At session end, closes must go through instead of minimizing, so the system
					// can shut the application down.
					ignoreClosed = false;
					break;

				case 0x0112: // WM_SYSCOMMAND
					// The low four bits of a system command are used internally by the system, so
					// they are masked off before the comparison.
					if ((LOWORD((int)wParam) & 0xfff0) == 0xf060) // SC_CLOSE
					{
						ignoreClosed = true;
					}
					break;
			}

			return IntPtr.Zero;
		}

		/// <summary>
		/// Keeps the low 16 bits, so 0x0001F060 gives 0xF060.
		/// </summary>
		private static int LOWORD(int n)
		{
			return n & 0xffff;
		}
	}
}
