/*
 * Lists running processes in a grid, keyed by executable file name without extension, and hands
 * the processes the user picks to EOnSelect subscribers. The constructor fills the dictionary
 * once, skipping processes whose MainModule cannot be read, whose company is ignored, whose name
 * is already listed, or whose path ProcessHelper.Contains accepts. A double-click, a per-row
 * button or a multi-row context menu all go through Add, which raises the event and removes picked
 * entries so they cannot be chosen twice.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Windows.Controls;
using FenroZo.Code.DataTypes;
using FenroZo.Code.Handlers;
using FenroZo.Code.Helpers;

namespace FenroZo.Windows
{
	/// <summary>
	/// Interaction logic for ProcessSelection.xaml
	/// </summary>
	public partial class ProcessSelection : Window
	{
		private Dictionary<string, Proc> Processes = new Dictionary<string, Proc>();
		/// <summary>
		/// Keys are company names; a match drops the process unless its name is exactly IEXPLORE or
		/// iexplore.
		/// </summary>
		private Dictionary<string, bool> IgnoreList = new Dictionary<string, bool>()
		                                              {
			                                              {"Microsoft Corporation", true},
		                                              };

		public delegate void EProcList(Proc ProcessList);

		public event EProcList EOnSelect;

		public ProcessSelection()
		{
			InitializeComponent();
			// The grid is bound to the dictionary itself, so every later removal is followed by
			// Items.Refresh to show the change.
			ProcessList.ItemsSource = Processes;

			var runningProcesses = Process.GetProcesses();

			foreach (var process in runningProcesses)
			{
				// Reading MainModule can throw for some processes; such a process is logged and
				// skipped rather than ending the loop.
				try
				{
					var ProcName = Path.GetFileNameWithoutExtension(process.MainModule.FileName);

					var Company = process.MainModule.FileVersionInfo.CompanyName;

					if (ProcName == null || Company == null) { continue; }

					if (IgnoreList.ContainsKey(Company) && ProcName != "IEXPLORE" && ProcName != "iexplore") { continue; }
					// The first process found under a name wins, so a second running instance adds
					// nothing.
					if (Processes.ContainsKey(ProcName)) { continue; }
					if (ProcessHelper.Contains(process.MainModule.FileName)) { continue; }

					Processes.Add(ProcName, new Proc(process.MainModule.FileName));
				}
				catch (Exception ex)
				{
					Log.Warning(ex.Message, ex.StackTrace);
				}
			}
		}

		private void ProcessList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (ProcessList.SelectedItems.Count >= 1)
			{
				Add((KeyValuePair<string, Proc>)ProcessList.SelectedItem);
			}
		}

		private void SelectContextMenu_Click(object sender, RoutedEventArgs e)
		{
			if (ProcessList.SelectedItems.Count >= 1)
			{
				// Keys are collected and removed only after every selected entry has been raised,
				// followed by a single refresh.
				List<string> ListOfKeys = new List<string>();
				foreach (KeyValuePair<string, Proc> keyValuePair in ProcessList.SelectedItems)
				{
					Add(keyValuePair, false);
					ListOfKeys.Add(keyValuePair.Key);
				}

				foreach (string key in ListOfKeys)
				{
					Processes.Remove(key);
				}

				ProcessList.Items.Refresh();
			}
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Walks up from the clicked button to its row, whose DataContext is the dictionary
			// entry shown there.
			var Row = UiHelper.GetVisualParent<Microsoft.Windows.Controls.DataGridRow>((Button)sender);
			if (Row != null)
			{
				Add((KeyValuePair<string, Proc>)Row.DataContext);
			}

		}

		/// <summary>
		/// With autoremove false, the caller must remove the entry and refresh the grid itself.
		/// </summary>
		private void Add(KeyValuePair<string, Proc> Proc, bool autoremove = true)
		{
			if (EOnSelect != null) { EOnSelect(Proc.Value); }
			if (autoremove)
			{
				Processes.Remove(Proc.Key);
				ProcessList.Items.Refresh();
			}
		}
	}
}
