namespace AnalyzeFIT
{
	partial class AnalyzeFIT
	{
		private System.Windows.Forms.FlowLayoutPanel toolPanel;
		private System.Windows.Forms.Button openButton;
		private System.Windows.Forms.ComboBox XAxisComboBox1;
		private System.Windows.Forms.NumericUpDown baseSmoothingNumericUpDown1;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private ZedGraph.ZedGraphControl zedGraphControl1;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;

		private void InitializeComponent()
		{
			this.toolPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.openButton = new System.Windows.Forms.Button();
			this.XAxisComboBox1 = new System.Windows.Forms.ComboBox();
			this.baseSmoothingNumericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.zedGraphControl1 = new ZedGraph.ZedGraphControl();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			((System.ComponentModel.ISupportInitialize)(this.baseSmoothingNumericUpDown1)).BeginInit();
			this.toolPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolPanel
			// 
			this.toolPanel.AutoSize = true;
			this.toolPanel.Controls.Add(this.openButton);
			this.toolPanel.Controls.Add(this.XAxisComboBox1);
			this.toolPanel.Controls.Add(this.baseSmoothingNumericUpDown1);
			this.toolPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.toolPanel.Name = "toolPanel";
			// 
			// openButton
			// 
			this.openButton.AutoSize = true;
			this.openButton.Name = "openButton";
			this.openButton.Text = "Open";
			this.openButton.Click += new System.EventHandler(this.openButton_Click);
			// 
			// XAxisComboBox1
			// 
			this.XAxisComboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.XAxisComboBox1.Items.AddRange(new object[] { "Clock", "Elapsed", "Distance" });
			this.XAxisComboBox1.Name = "XAxisComboBox1";
			this.XAxisComboBox1.Width = 200;
			this.XAxisComboBox1.SelectedIndexChanged += new System.EventHandler(this.Redraw);
			// 
			// baseSmoothingNumericUpDown1
			// 
			this.baseSmoothingNumericUpDown1.DecimalPlaces = 1;
			this.baseSmoothingNumericUpDown1.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
			this.baseSmoothingNumericUpDown1.Name = "baseSmoothingNumericUpDown1";
			this.baseSmoothingNumericUpDown1.ValueChanged += new System.EventHandler(this.Redraw);
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.AutoScroll = true;
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.Width = 580;
			// 
			// zedGraphControl1
			// 
			this.zedGraphControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.zedGraphControl1.Name = "zedGraphControl1";
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.Filter = "FIT files (*.fit)|*.fit";
			this.openFileDialog1.Multiselect = true;
			// 
			// AnalyzeFIT
			// 
			this.ClientSize = new System.Drawing.Size(1360, 760);
			this.Controls.Add(this.zedGraphControl1);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.toolPanel);
			this.Name = "AnalyzeFIT";
			this.Text = "AnalyzeFIT";
			((System.ComponentModel.ISupportInitialize)(this.baseSmoothingNumericUpDown1)).EndInit();
			this.toolPanel.ResumeLayout(false);
			this.toolPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
