using System;
using System.Windows.Forms;

namespace AnalyzeFIT
{
	/// <summary>
	/// The main window: a table of loaded files and their channels beside the chart.
	/// </summary>
	public partial class AnalyzeFIT : Form
	{
		private AnalyzerModel model;

		public AnalyzeFIT(string[] margs)
		{
			InitializeComponent();
			model = new AnalyzerModel(tableLayoutPanel1, zedGraphControl1, XAxisComboBox1, baseSmoothingNumericUpDown1);
			XAxisComboBox1.SelectedItem = "Elapsed";
			OpenFiles(margs);
		}

		/// <summary>
		/// A file that can't be read is reported and skipped; the rest still load.
		/// </summary>
		private void OpenFiles(string[] filenames)
		{
			foreach (string filename in filenames)
			{
				try
				{
					model.openFIT(filename);
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
			}
		}

		private void openButton_Click(object sender, EventArgs e)
		{
			if (openFileDialog1.ShowDialog() == DialogResult.OK)
				OpenFiles(openFileDialog1.FileNames);
		}

		private void Redraw(object sender, EventArgs e)
		{
			model.RefreshGraphs();
		}
	}
}
