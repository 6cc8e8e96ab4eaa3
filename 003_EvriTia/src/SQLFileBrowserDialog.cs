using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvriTia
{
	/// <summary>
	/// Ordnerauswahl auf dem Datenbankserver (z. B. für den Pfad der Datensicherung): Laufwerke und Ordner, wie sie der
	/// Server sieht, aufgeklappt erst bei Bedarf; ein neuer Unterordner kann angelegt werden. Nach "OK" steht der gewählte
	/// Pfad in FilePath.
	/// </summary>
	public class SQLFileBrowserDialog : TDialogWindow
	{
		private readonly ISqlPathAccess _sqlPathAccess;
		private readonly TreeView _tree = new TreeView { MinHeight = 250, MinWidth = 350 };
		private readonly TextBox _path = new TextBox { Margin = new Thickness(0, 6, 0, 6) };
		private readonly TextBox _newFolder = new TextBox { MinWidth = 150 };

		/// <param name="sqlPathAccess">Zugriff auf die Ordner des Datenbankservers</param>
		/// <param name="lastPath">bisher gewählter Pfad; vorbelegt</param>
		public SQLFileBrowserDialog(ISqlPathAccess sqlPathAccess, string lastPath)
		{
			_sqlPathAccess = sqlPathAccess;
			FilePath = lastPath ?? string.Empty;
			Title = "Ordner auf dem Datenbankserver wählen";
			SizeToContent = SizeToContent.WidthAndHeight;
			ResizeMode = ResizeMode.NoResize;

			_path.Text = FilePath;
			_tree.SelectedItemChanged += (s, e) =>
			{
				if ((e.NewValue as TreeViewItem)?.Tag is DSQLFolder folder)
					_path.Text = folder.Fullpath;
			};

			var create = new Button { Content = "Ordner anlegen", Margin = new Thickness(6, 0, 0, 0), MinWidth = 75 };
			create.Click += (s, e) => CreateFolder();
			var newFolderPanel = new DockPanel();
			DockPanel.SetDock(create, Dock.Right);
			newFolderPanel.Children.Add(create);
			newFolderPanel.Children.Add(_newFolder);

			var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(4) };
			ok.Click += (s, e) =>
			{
				FilePath = _path.Text;
				DialogResult = true;
			};
			var cancel = new Button { Content = "Abbrechen", IsCancel = true, MinWidth = 75, Margin = new Thickness(4) };
			var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
			buttons.Children.Add(ok);
			buttons.Children.Add(cancel);

			var panel = new StackPanel { Margin = new Thickness(12) };
			panel.Children.Add(_tree);
			panel.Children.Add(_path);
			panel.Children.Add(newFolderPanel);
			panel.Children.Add(buttons);
			Content = panel;

			Loaded += (s, e) => LoadDrives();
		}

		/// <summary>
		/// Der gewählte Pfad (mit abschließendem Backslash, wenn aus der Liste gewählt).
		/// </summary>
		public string FilePath { get; private set; }

		private void LoadDrives()
		{
			try
			{
				Title = $"Ordner auf dem Datenbankserver {_sqlPathAccess.GetSQLHostName()} wählen";
				foreach (var drive in _sqlPathAccess.GetFixedDrives())
					_tree.Items.Add(CreateItem(drive, drive.Description ?? drive.Name));
				SelectPath(FilePath);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, "Die Ordner des Datenbankservers können nicht gelesen werden.\n\n" + ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Ein Eintrag mit einem Platzhalter-Kind, damit er aufklappbar ist; die Unterordner werden beim ersten Aufklappen gelesen.
		/// </summary>
		private TreeViewItem CreateItem(DSQLFolder folder, string header)
		{
			var item = new TreeViewItem { Header = header, Tag = folder };
			item.Items.Add(new TreeViewItem());
			item.Expanded += (s, e) =>
			{
				if (ReferenceEquals(e.OriginalSource, item))
					LoadSubFolders(item);
			};
			return item;
		}

		private void LoadSubFolders(TreeViewItem item)
		{
			if (item.Items.Count != 1 || (item.Items[0] as TreeViewItem)?.Tag != null)
				return;
			item.Items.Clear();
			var folder = (DSQLFolder)item.Tag;
			foreach (var sub in _sqlPathAccess.GetSubFolders(folder.Fullpath).OrderBy(f => f.Name_Lower))
				item.Items.Add(CreateItem(sub, sub.Name));
		}

		/// <summary>
		/// Klappt die Ordner bis zum Pfad auf und wählt den tiefsten gefundenen.
		/// </summary>
		private void SelectPath(string path)
		{
			if (string.IsNullOrWhiteSpace(path))
				return;
			var full = path.EndsWith("\\") ? path : path + "\\";
			ItemsControl parent = _tree;
			TreeViewItem found = null;
			while (true)
			{
				var next = parent.Items.OfType<TreeViewItem>().FirstOrDefault(i => i.Tag is DSQLFolder f && f.Fullpath != null
					&& full.StartsWith(f.Fullpath, StringComparison.OrdinalIgnoreCase));
				if (next == null)
					break;
				found = next;
				LoadSubFolders(next);
				next.IsExpanded = true;
				parent = next;
			}
			if (found != null)
				found.IsSelected = true;
			_path.Text = path;
		}

		/// <summary>
		/// Legt den eingegebenen Unterordner im gewählten Ordner an und wählt ihn.
		/// </summary>
		private void CreateFolder()
		{
			var name = _newFolder.Text.Trim();
			if (!(_tree.SelectedItem is TreeViewItem item) || !(item.Tag is DSQLFolder folder) || name.Length == 0)
				return;
			try
			{
				var path = folder.Fullpath + name + "\\";
				_sqlPathAccess.CreateSubFolder(path);
				item.Items.Clear();
				item.Items.Add(new TreeViewItem());
				LoadSubFolders(item);
				item.IsExpanded = true;
				SelectPath(path);
				_newFolder.Text = string.Empty;
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, "Der Ordner kann nicht angelegt werden.\n\n" + ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}
	}
}
