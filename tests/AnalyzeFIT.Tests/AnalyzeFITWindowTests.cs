/*
 * Builds the real main window with sample paths as its command-line arguments, finds controls by
 * their designer names and changes them as a user would. It then reads back the table layout and
 * the ZedGraph pane. The asserts run right after each change, so they rely on the redraw finishing
 * inside the change event. The paths are relative and resolve against the test run's working
 * directory.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZedGraph;

namespace AnalyzeFIT.Tests
{
	/// <summary>
	/// Drives the main window as a user would, through its own controls; no path here reaches a
	/// message box.
	/// </summary>
	public class AnalyzeFITWindowTests
	{
		/// <summary>
		/// The search reaches nested controls as well. First throws if nothing of type T has that
		/// name, which fails the test at the lookup instead of at a later null.
		/// </summary>
		private static T Find<T>(Control parent, string name) where T : Control
		{
			return parent.Controls.Find(name, true).OfType<T>().First();
		}

		/// <summary>
		/// The control of type T named after a channel in the given table column.
		/// </summary>
		private static T Cell<T>(AnalyzeFIT window, string name, int column) where T : Control
		{
			TableLayoutPanel table = Find<TableLayoutPanel>(window, "tableLayoutPanel1");
			// The search covers only the table's direct children. Each file column repeats the
			// same channel names, so only the cell's column tells the controls apart.
			return table.Controls.Find(name, false).OfType<T>().First(c => table.GetCellPosition(c).Column == column);
		}

		[Fact]
		public void CommandLineFilesGetAButtonAndAColumnOfChannels()
		{
			using (AnalyzeFIT window = new AnalyzeFIT(new[] { "samples/ride.fit", "samples/run.fit" }))
			{
				TableLayoutPanel table = Find<TableLayoutPanel>(window, "tableLayoutPanel1");
				Button[] buttons = table.Controls.OfType<Button>().ToArray();
				Assert.Equal(new[] { "ride.fit", "run.fit" }, buttons.Select(b => b.Text));
				// Each file takes two columns: its checkboxes, then their smoothing boxes. That
				// puts ride.fit at 0 and run.fit at 2.
				Assert.Equal(new[] { 0, 2 }, buttons.Select(b => table.GetCellPosition(b).Column));
				Assert.All(buttons, b => Assert.Equal(0, table.GetCellPosition(b).Row));

				CheckBox rideHeartRate = Cell<CheckBox>(window, "HeartRate", 0);
				int row = table.GetCellPosition(rideHeartRate).Row;
				Assert.Equal(row, table.GetCellPosition(Cell<NumericUpDown>(window, "HeartRate", 1)).Row);
				Assert.Equal(row, table.GetCellPosition(Cell<CheckBox>(window, "HeartRate", 2)).Row);
				Assert.Equal(14, table.Controls.OfType<CheckBox>().Count(c => table.GetCellPosition(c).Column == 0));

				ComboBox xAxis = Find<ComboBox>(window, "XAxisComboBox1");
				Assert.Equal("Elapsed", xAxis.Text);
				// Both files have HeartRate (columns 0 and 2), yet the x-axis list is expected to
				// hold the name once.
				Assert.Equal(1, xAxis.Items.Cast<string>().Count(item => item == "HeartRate"));
			}
		}

		[Fact]
		public void EachXAxisChoiceDrawsTheCheckedChannels()
		{
			using (AnalyzeFIT window = new AnalyzeFIT(new[] { "samples/ride.fit", "cases/arrays.fit" }))
			{
				ComboBox xAxis = Find<ComboBox>(window, "XAxisComboBox1");
				GraphPane pane = Find<ZedGraphControl>(window, "zedGraphControl1").GraphPane;
				Cell<CheckBox>(window, "HeartRate", 0).Checked = true;
				Cell<CheckBox>(window, "Power", 0).Checked = true;

				xAxis.SelectedItem = "Clock";
				Assert.Equal(new[] { "HeartRate", "Power" }, pane.CurveList.Select(c => c.Label.Text));
				Assert.Equal(new[] { "HeartRate", "Power" }, pane.Y2AxisList.Select(a => a.Title.Text));
				// ride.fit has 120 records, and its HeartRate is null for records 10 to 14. 120 −
				// 5 = 115, so null values give no point.
				Assert.Equal(115, pane.CurveList[0].Points.Count);
				// XDate values are days, so the 08:00:00 to 08:01:59 span matches the 119 seconds
				// that Elapsed shows as 119 / 86400.
				Assert.Equal(new XDate(2026, 6, 1, 8, 0, 0), pane.XAxis.Scale.Min, 9);
				Assert.Equal(new XDate(2026, 6, 1, 8, 1, 59), pane.XAxis.Scale.Max, 9);

				xAxis.SelectedItem = "Elapsed";
				Assert.Equal(0, pane.XAxis.Scale.Min);
				Assert.Equal(119 / 86400.0, pane.XAxis.Scale.Max, 9);

				xAxis.SelectedItem = "Distance";
				// The first distance in ride.fit is 8 m, which the axis shows as 8 / 1000 = 0.008.
				Assert.Equal(0.008, pane.XAxis.Scale.Min, 9);
				Assert.InRange(pane.XAxis.Scale.Max, 0.9, 1.0);

				// Picking a channel as the x axis doubles the curves with an "r2" label each.
				// Power against itself fits exactly, so its r2 is 1.
				xAxis.SelectedItem = "Power";
				Assert.Equal(4, pane.CurveList.Count);
				Assert.Equal(2, pane.Y2AxisList.Count);
				Assert.StartsWith("HeartRate r2:", pane.CurveList[1].Label.Text);
				Assert.Equal("Power r2:1", pane.CurveList[3].Label.Text);

				// arrays.fit has neither Power nor Distance, so its channel gets no points.
				Cell<CheckBox>(window, "HeartRate", 2).Checked = true;
				Assert.Equal(0, pane.CurveList[4].Points.Count);
				xAxis.SelectedItem = "Distance";
				// Back on Distance there is one curve per checked channel: ride HeartRate, ride
				// Power, arrays HeartRate. The third one, at index 2, has no points.
				Assert.Equal(0, pane.CurveList[2].Points.Count);

				Cell<CheckBox>(window, "HeartRate", 2).Checked = false;
				Cell<CheckBox>(window, "HeartRate", 0).Checked = false;
				Cell<CheckBox>(window, "Power", 0).Checked = false;
				Assert.Empty(pane.CurveList);
				Assert.Empty(pane.Y2AxisList);
			}
		}

		[Fact]
		public void SmoothingAddsBothBoxesAndKeepsTheStoredSeries()
		{
			using (AnalyzeFIT window = new AnalyzeFIT(new[] { "samples/ride.fit" }))
			{
				GraphPane pane = Find<ZedGraphControl>(window, "zedGraphControl1").GraphPane;
				Cell<CheckBox>(window, "Power", 0).Checked = true;
				double first = pane.CurveList[0].Points[0].Y;
				double second = pane.CurveList[0].Points[1].Y;

				Cell<NumericUpDown>(window, "Power", 1).Value = 1.5M;
				Find<NumericUpDown>(window, "baseSmoothingNumericUpDown1").Value = 0.5M;
				// The channel and base amounts add up to 1.5 + 0.5 = 2. Each new value then weighs
				// 1 / (1 + 2), so the second point becomes first + (second − first) / 3.
				Assert.Equal(first + (second - first) / 3, pane.CurveList[0].Points[1].Y, 9);

				Cell<NumericUpDown>(window, "Power", 1).Value = 0;
				Find<NumericUpDown>(window, "baseSmoothingNumericUpDown1").Value = 0;
				// With both amounts at zero, the raw second value comes back. This shows that
				// smoothing never altered the stored series.
				Assert.Equal(second, pane.CurveList[0].Points[1].Y);
			}
		}
	}
}
