// Stand-in for the Visual SourceSafe explorer (VssExplorer.VssExp), which needs a SourceSafe
// installation that these systems lack. It shows as a tree the $/ paths that the database's
// journal names (srcsafe.ini's Journal_File entry), and raises DataSelected with the one chosen.
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace VssExplorer
{
	public delegate bool VssExpEventHandler(object sender, VssExpEventArgs e);

	public class VssExpEventArgs : EventArgs
	{
		public string Database;
		public string Project;
	}

	public class VssExp : Form
	{
		private TreeView treeViewProjects;
		private Button buttonSelect;
		private string _database;

		public event VssExpEventHandler DataSelected;

		public VssExp()
		{
			treeViewProjects = new TreeView();
			treeViewProjects.Dock = DockStyle.Fill;
			treeViewProjects.HideSelection = false;
			treeViewProjects.DoubleClick += new EventHandler(buttonSelect_Click);
			buttonSelect = new Button();
			buttonSelect.Dock = DockStyle.Bottom;
			buttonSelect.Text = "Select";
			buttonSelect.Click += new EventHandler(buttonSelect_Click);
			Controls.Add(treeViewProjects);
			Controls.Add(buttonSelect);
			ClientSize = new System.Drawing.Size(320, 400);
			Text = "VSS Explorer";
		}

		/// <summary>
		/// Reads the projects of the database whose srcsafe.ini is at iniPath. Returns false, with
		/// a message, when the ini or its journal cannot be read.
		/// </summary>
		public bool Open(IWin32Window owner, string ssDir, string iniPath, string user, string password)
		{
			string journalText;
			try
			{
				string journal = null;
				foreach (string line in File.ReadAllLines(iniPath))
				{
					int index = line.IndexOf('=');
					if (index > 0 && string.Compare(line.Substring(0, index).Trim(), "Journal_File", true) == 0)
						journal = line.Substring(index + 1).Trim();
				}
				if (journal == null || journal == "")
					throw new IOException("No Journal_File entry in " + iniPath + ".");
				journalText = File.ReadAllText(Path.Combine(Path.GetDirectoryName(iniPath), journal));
			}
			catch (Exception ex)
			{
				MessageBox.Show(owner, ex.Message, "VSS Explorer", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			_database = ssDir;
			Text = "VSS Explorer - " + ssDir;
			treeViewProjects.Nodes.Clear();
			TreeNode root = treeViewProjects.Nodes.Add("$/");
			root.Tag = "$/";
			foreach (Match m in Regex.Matches(journalText, @"^\$/([^\r\n]*)", RegexOptions.Multiline))
			{
				TreeNode node = root;
				string path = "$";
				foreach (string name in m.Groups[1].Value.Split('/'))
				{
					if (name == "")
						continue;
					path += "/" + name;
					TreeNode child = null;
					foreach (TreeNode n in node.Nodes)
					{
						if ((string)n.Tag == path)
							child = n;
					}
					if (child == null)
					{
						child = node.Nodes.Add(name);
						child.Tag = path;
					}
					node = child;
				}
			}
			root.Expand();
			return true;
		}

		/// <summary>
		/// Hides the window, so that it can be opened again.
		/// </summary>
		public new void Close()
		{
			Hide();
		}

		private void buttonSelect_Click(object sender, EventArgs e)
		{
			TreeNode node = treeViewProjects.SelectedNode;
			if (node == null || DataSelected == null)
				return;
			VssExpEventArgs args = new VssExpEventArgs();
			args.Database = _database;
			args.Project = (string)node.Tag;
			DataSelected(this, args);
		}
	}
}
