/*
 * Loads FIT files, builds a grid of per-channel checkboxes and smoothing inputs in a
 * TableLayoutPanel, and draws the checked channels of all loaded files on one ZedGraph pane.
 * openFIT parses a file and passes it to AddFit, then calls RefreshGraphs. AddFit stores the file
 * in fits and appends one dictionary each to the parallel Checkboxes and Smoothers lists. Every
 * checkbox tick or smoothing change calls RefreshGraphs again, which rebuilds the whole chart from
 * the x-axis combo box and the base smoothing value. Files sit side by side in pairs of columns,
 * and each channel name keeps one row across all files.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing;
using ZedGraph;



namespace AnalyzeFIT
{
    public class AnalyzerModel
    {
        private TableLayoutPanel tableLayoutPanel1;
        private ZedGraphControl zedGraphControl1;
        private NumericUpDown baseSmoothingNumericUpDown1;
        private ComboBox XAxisComboBox1;

        /// <summary>
        /// Maps a channel name to its table row, so the same channel from different files lines up
        /// on one row. The first file that has a channel allocates its row from lastRow.
        /// </summary>
        private Dictionary<string, int> ShowCheckBoxRows = new Dictionary<string, int>();
        private Dictionary<string, int> SmoothCheckBoxRows = new Dictionary<string, int>();
        /// <summary>
        /// Keyed by the file name, which is also the text of that file's button. Adding a name that
        /// is already present is refused in AddFit.
        /// </summary>
        private Dictionary<string, ProcessFIT> fits = new Dictionary<string, ProcessFIT>();
        /// <summary>
        /// Holds one dictionary per file, appended in the order files are added, so entry n belongs
        /// to the nth file in fits. Smoothers below follows the same order.
        /// </summary>
        private List<Dictionary<string, CheckBox>> Checkboxes = new List<Dictionary<string, CheckBox>>();
        private List<Dictionary<string, NumericUpDown>> Smoothers = new List<Dictionary<string, NumericUpDown>>();
        /// <summary>
        /// Next free row for a new channel name. It starts at 1 because row 0 holds the file
        /// buttons.
        /// </summary>
        private int lastRow = 1;

        private Stopwatch Sub_AddFit = new Stopwatch();
        private Stopwatch Sub_RefreshGraphs = new Stopwatch();




        /// <summary>
        /// Colour and line width for one curve, as chosen by GetColor from the curve's position in
        /// the chart.
        /// </summary>
        private struct Coloring
        {
            public Color color;
            public float thickness;
        };






        /// <summary>
        /// Keeps references to controls owned by the form and creates none of its own. AddFit fills
        /// the panel and combo box, and RefreshGraphs draws on the graph control.
        /// </summary>
        public AnalyzerModel(TableLayoutPanel tableLayoutPanel1,
            ZedGraphControl zedGraphControl1,
            ComboBox XAxisComboBox1,
            NumericUpDown baseSmoothingNumericUpDown1)
        {
            this.tableLayoutPanel1 = tableLayoutPanel1;
            this.zedGraphControl1 = zedGraphControl1;
            this.XAxisComboBox1 = XAxisComboBox1;
            this.baseSmoothingNumericUpDown1 = baseSmoothingNumericUpDown1;
        }

        /// <summary>
        /// Adds one file's controls to the panel without drawing anything. A duplicate file name
        /// only shows a message and changes no state.
        /// </summary>
        public void AddFit(ProcessFIT aProcessFIT)
        {
            if (fits.ContainsKey(aProcessFIT.file))
            {
                MessageBox.Show("Sorry, file already added");
            }
            else
            {
                Sub_AddFit.Start();
                // Layout is suspended while many controls are added, so the panel lays itself out
                // once when ResumeLayout is called.
                tableLayoutPanel1.SuspendLayout();

                fits.Add(aProcessFIT.file, aProcessFIT);
                Dictionary<string, CheckBox> aChecklist = new Dictionary<string, CheckBox>();
                Checkboxes.Add(aChecklist);
                Dictionary<string, NumericUpDown> aSmooth = new Dictionary<string, NumericUpDown>();
                Smoothers.Add(aSmooth);


                // Each file takes two columns: checkboxes in startCol and smoothing inputs in
                // startCol + 1. The first file gets columns 0 and 1, and the third gets columns 4
                // and 5.
                int startCol = 2 * (fits.Count - 1);

                Button aButton = new Button();
                aButton.Text = aProcessFIT.file;
                aButton.AutoSize = true;
                aButton.Click += fileButton_Click;
                tableLayoutPanel1.Controls.Add(aButton, startCol, 0);


                // Grows the column count so that startCol and startCol + 1 exist. With a panel
                // that starts at one column, the first file takes it to 2 and the second to 4.
                if (startCol > tableLayoutPanel1.ColumnCount - 1)
                {
                    tableLayoutPanel1.ColumnCount++;
                    tableLayoutPanel1.ColumnStyles.Add(
                        new ColumnStyle(SizeType.AutoSize)
                        );
                }
                tableLayoutPanel1.ColumnCount++;
                tableLayoutPanel1.ColumnStyles.Add(
                    new ColumnStyle(SizeType.AutoSize)
                    );



                // Adds one checkbox and one smoothing input for each channel of the file, and
                // offers the channel as an x-axis choice.
                foreach (var column in aProcessFIT.data)
                {
                    CheckBox aCheckBox = new CheckBox();
                    aCheckBox.Name = column.Key;
                    aCheckBox.Text = column.Key;
                    aCheckBox.AutoSize = true;
                    aCheckBox.CheckedChanged += aCheckBox_CheckedChanged;

                    NumericUpDown aNumeric = new NumericUpDown();
                    aNumeric.Name = column.Key;
                    // Value is set before ValueChanged is attached, so building the control does
                    // not trigger a redraw.
                    aNumeric.Value = 0;
                    aNumeric.Increment = 0.1M;
                    aNumeric.Minimum = 0;
                    aNumeric.Maximum = 100;
                    aNumeric.DecimalPlaces = 1;
                    // Left at its default size: Mono sizes an AutoSize NumericUpDown to 20 x 4 pixels.
                    // Value changes share the checkbox handler, so any change redraws the chart.
                    aNumeric.ValueChanged += aCheckBox_CheckedChanged;

                    int currentRow;
                    // A channel seen in an earlier file reuses that row. A new channel takes
                    // lastRow, which then moves down. If file A has speed and power, they get rows
                    // 1 and 2; a later file with power and cadence puts power on row 2 and cadence
                    // on row 3.
                    if (ShowCheckBoxRows.ContainsKey(column.Key))
                    {
                        currentRow = ShowCheckBoxRows[column.Key];
                    }
                    else
                    {
                        currentRow = lastRow++;
                        ShowCheckBoxRows.Add(column.Key, currentRow);

                    }

                    tableLayoutPanel1.Controls.Add(aCheckBox, startCol, currentRow);
                    tableLayoutPanel1.Controls.Add(aNumeric, startCol + 1, currentRow);
                    aChecklist.Add(column.Key, aCheckBox);
                    aSmooth.Add(column.Key, aNumeric);

                    // The combo box collects the union of channel names across files, each listed
                    // once.
                    if (!XAxisComboBox1.Items.Contains(column.Key))
                        XAxisComboBox1.Items.Add(column.Key);
                }
                tableLayoutPanel1.ResumeLayout();

                Sub_AddFit.Stop();
            }
        }
        /// <summary>
        /// Rebuilds the chart from scratch: each checked channel of each file becomes a curve with
        /// its own right-hand axis, and the x range covers every plotted point.
        /// </summary>
        public void RefreshGraphs()
        {
            Sub_RefreshGraphs.Start();

            //get the pane
            GraphPane aPane = zedGraphControl1.GraphPane;

            //x-axis
            string XAxis = XAxisComboBox1.Text;
            aPane.Title.Text = "Ralvotor's Analyze FIT File";
            bool CurvesAreLines = true;
            // The x mode is picked by a case-insensitive substring test, in this order. A name
            // that contains both "clock" and "distance" is treated as clock time.
            if (XAxis.ToLower().Contains("clock"))
            {
                aPane.XAxis.Type = AxisType.Date;
                aPane.XAxis.Title.Text = "Clock (HH:MM:SS)";
                aPane.XAxis.Scale.Format = "HH:mm:ss";
                aPane.XAxis.Scale.MajorUnit = DateUnit.Minute;
                aPane.XAxis.Scale.MinorUnit = DateUnit.Minute;
            }
            else if (XAxis.ToLower().Contains("elapsed"))
            {
                aPane.XAxis.Type = AxisType.Date;
                aPane.XAxis.Title.Text = "Elapsed (HH:MM:SS)";
                aPane.XAxis.Scale.Format = "HH:mm:ss";
                aPane.XAxis.Scale.MajorUnit = DateUnit.Minute;
                aPane.XAxis.Scale.MinorUnit = DateUnit.Minute;
            }
            else if (XAxis.ToLower().Contains("distance"))
            {
                aPane.XAxis.Type = AxisType.Linear;
                aPane.XAxis.Title.Text = "Distance (Km)";
                aPane.XAxis.Scale.Format = "n";
            }
            else
            {
                // Any other x channel gives a scatter plot, and a fitted regression line is drawn
                // for each curve further down.
                CurvesAreLines = false;
                aPane.XAxis.Type = AxisType.Linear;
                aPane.XAxis.Title.Text = XAxis;
                aPane.XAxis.Scale.Format = "n";
            }
            // Old curves and right-hand axes are removed first, so unchecked channels disappear.
            // The control is repainted empty before the new curves are built.
            aPane.CurveList.Clear();
            aPane.Y2AxisList.Clear();
            zedGraphControl1.Invalidate();
            zedGraphControl1.Refresh();


            // With HaveYAxis false, the left axis is hidden and every curve takes the else branch
            // below, getting its own Y2 axis.
            bool HaveYAxis = false;
            if (!HaveYAxis) aPane.YAxis.IsVisible = false;


            DateTime? globalMinTime = null;
            DateTime? globalMaxTime = null;
            int curvesAdded = 0;
            int fitIndex = 0;
            // Running x range over all plotted points of all curves. It sets the x-axis limits and
            // the span of the regression lines.
            double lowest = double.MaxValue;
            double highest = double.MinValue;
            foreach (var fitEntry in fits)
            {
                ProcessFIT afit = fitEntry.Value;
                // fitIndex is the position of this file in the parallel Checkboxes and Smoothers
                // lists.
                Dictionary<string, CheckBox> aChecklist = Checkboxes[fitIndex];
                Dictionary<string, NumericUpDown> aSmooth = Smoothers[fitIndex];
                fitIndex++;

                // Reads the first and last timestamps, so a file with no timestamps throws here.
                DateTime Time1 = afit.TimeStamps[0];
                DateTime Time2 = afit.TimeStamps[afit.TimeStamps.Count - 1];
                if (!globalMinTime.HasValue || Time1 < globalMinTime) globalMinTime = Time1;
                if (!globalMaxTime.HasValue || Time2 > globalMaxTime) globalMaxTime = Time2;



                foreach (var column in afit.data)
                {
                    if (aChecklist[column.Key].Checked)
                    {
                        PointPairList pairs = new PointPairList();
                        List<double?> smoothTmp = column.Value;
                        // The smoothing amount is the channel's own input plus the base input. For
                        // example, 1.5 plus 2.0 gives 3.5.
                        Utils.Smooth(ref smoothTmp, (double)(aSmooth[column.Key].Value + baseSmoothingNumericUpDown1.Value));
                        for (int i = 0; i < smoothTmp.Count; i++)
                        {
                            double? val = smoothTmp[i];
                            if (val.HasValue)
                            {
                                // A sample is plotted only when both y and its x value exist. The
                                // x value comes from the timestamp, the distance or another
                                // channel at the same sample index i.
                                double? xvar = 0;
                                if (XAxis.ToLower().Contains("clock"))
                                {
                                    xvar = new XDate(afit.TimeStamps[i]);
                                }
                                else if (XAxis.ToLower().Contains("elapsed"))
                                {
                                    // XDate values count days, so the difference is elapsed time
                                    // as a fraction of a day. For example, 90 s is about 0.00104,
                                    // which the date axis shows as 00:01:30.
                                    double X1 = new XDate(afit.TimeStamps[i]);
                                    double XS = new XDate(afit.StartTime);
                                    xvar = X1 - XS;
                                }
                                else if (XAxis.ToLower().Contains("distance"))
                                {
                                    // val is reused for the distance; the plotted y still comes
                                    // from smoothTmp[i]. For example, 2500 m gives x = 2.5 km.
                                    // A file without distance gets no points.
                                    val = i < afit.DistanceMeters.Count ? afit.DistanceMeters[i] : null;
                                    double km = 1000;
                                    xvar = val / km;
                                }
                                else
                                {
                                    // The x channel is indexed by the same sample number as the
                                    // plotted channel. A file without that channel gets no points.
                                    xvar = afit.data.ContainsKey(XAxis) ? afit.data[XAxis][i] : null;
                                }
                                if (xvar.HasValue)
                                {
                                    pairs.Add(xvar.Value, smoothTmp[i].Value);
                                    lowest = Math.Min(lowest, xvar.Value);
                                    highest = Math.Max(highest, xvar.Value);
                                }
                            }
                        }
                        // Colour and width follow the running curve count across all files, not
                        // the channel name.
                        Coloring aColoring = GetColor(curvesAdded);
                        LineItem myCurve;
                        LineItem RegressionPlot = null;
                        if (CurvesAreLines)
                        {
                            myCurve = aPane.AddCurve(column.Key, pairs, aColoring.color, SymbolType.None);
                            myCurve.Line.Width = aColoring.thickness;
                            myCurve.Symbol.Fill = new Fill(Color.White);
                        }
                        else
                        {
                            // Only RSquare is used, and only for the legend label. The drawn line
                            // comes from ZedGraph's own LinearRegression, spread over the x range
                            // gathered so far, which includes earlier curves.
                            Utils.LinearRegression(pairs, out double RSquare, out double Intercept, out double Slope);
                            myCurve = aPane.AddCurve(column.Key, pairs, aColoring.color, SymbolType.Default);
                            myCurve.Line.IsVisible = false;
                            string regressionLabel = string.Format("{0} r2:{1:#.####}", column.Key, RSquare);
                            PointPairList regression = pairs.LinearRegression(pairs, pairs.Count, lowest, highest);
                            RegressionPlot = aPane.AddCurve(regressionLabel, regression, aColoring.color, SymbolType.None);
                            myCurve.Line.Width = aColoring.thickness;
                            myCurve.Symbol.Fill = new Fill(Color.White);
                        }
                        if (curvesAdded == 0 && HaveYAxis)
                        {
                            aPane.YAxis.Title.Text = column.Key;
                            aPane.YAxis.Scale.FontSpec.FontColor = aColoring.color;
                            aPane.YAxis.Title.FontSpec.FontColor = aColoring.color;
                            aPane.YAxis.MajorTic.IsOpposite = false;
                            aPane.YAxis.MinorTic.IsOpposite = false;
                            aPane.YAxis.MajorGrid.IsZeroLine = false;
                            aPane.YAxis.Scale.Align = AlignP.Inside;
                            aPane.YAxis.Scale.Min = afit.minimums[column.Key] - Math.Abs(afit.minimums[column.Key]) * 0.001;
                            aPane.YAxis.Scale.Max = afit.maximums[column.Key] + Math.Abs(afit.maximums[column.Key]) * 0.001;
                        }
                        else
                        {
                            myCurve.IsY2Axis = true;
                            // Each curve uses the Y2 axis created for it in this same pass.
                            // Y2AxisList was cleared above, so curve k points at axis index k.
                            myCurve.YAxisIndex = HaveYAxis ? curvesAdded - 1 : curvesAdded;
                            if (RegressionPlot != null)
                            {
                                RegressionPlot.IsY2Axis = true;
                                RegressionPlot.YAxisIndex = HaveYAxis ? curvesAdded - 1 : curvesAdded;
                            }
                            Y2Axis axis = new Y2Axis(column.Key);
                            axis.IsVisible = true;
                            axis.MajorTic.IsInside = false;
                            axis.MinorTic.IsInside = false;
                            axis.Scale.FontSpec.FontColor = aColoring.color;
                            axis.Title.FontSpec.FontColor = aColoring.color;
                            axis.MajorTic.IsOpposite = false;
                            axis.MinorTic.IsOpposite = false;
                            axis.Scale.Align = AlignP.Inside;
                            // The axis limits come from the file's unsmoothed minimum and maximum,
                            // widened by 0.1% of their size. For example, a range of 100 to 200
                            // becomes 99.9 to 200.2.
                            axis.Scale.Min = afit.minimums[column.Key] - Math.Abs(afit.minimums[column.Key]) * 0.001;
                            axis.Scale.Max = afit.maximums[column.Key] + Math.Abs(afit.maximums[column.Key]) * 0.001;
                            axis.Type = AxisType.Linear;
                            aPane.Y2AxisList.Add(axis);
                        }
                        curvesAdded++;
                    }
                }
            }
            // If nothing was plotted, these stay at double.MaxValue and double.MinValue.
            aPane.XAxis.Scale.Min = lowest;
            aPane.XAxis.Scale.Max = highest;
            // Turns off ZedGraph's automatic magnitude multiplier, so x labels show plain values.
            aPane.XAxis.Scale.MagAuto = false;

            // ZedGraph's AxisChange needs a Y2 axis when no curve has data, so with no channel
            // checked the scales are left as they are.
            if (aPane.Y2AxisList.Count > 0) zedGraphControl1.AxisChange();
            zedGraphControl1.Invalidate();
            zedGraphControl1.Refresh();

            Sub_RefreshGraphs.Stop();
        }
        /// <summary>
        /// Parses the file, adds its controls and redraws. For a duplicate name, AddFit only warns,
        /// and the chart is still redrawn.
        /// </summary>
        public void openFIT(string filename)
        {
            ProcessFIT afit = new ProcessFIT(filename);
            AddFit(afit);
            RefreshGraphs();
        }
        /// <summary>
        /// Cycles through an eight-colour table and makes the line thicker each time the table
        /// wraps around.
        /// </summary>
        private Coloring GetColor(int num)
        {
            Coloring aColoring = new Coloring();
            //http://colorbrewer2.org/?type=qualitative&scheme=Dark2&n=8
            string[] ColorWheel = new string[] {
                    "#1b9e77",
                    "#d95f02",
                    "#7570b3",
                    "#e7298a",
                    "#66a61e",
                    "#e6ab02",
                    "#a6761d",
                    "#666666" };

            aColoring.color = ColorTranslator.FromHtml(ColorWheel[num % ColorWheel.Length]);
            // num / ColorWheel.Length is integer division, so curves 0 to 7 get width 1, curves 8
            // to 15 get width 2, and so on.
            aColoring.thickness = (float)Math.Floor(num / ColorWheel.Length + 1d);

            return aColoring;
        }
        /// <summary>
        /// Shared by every checkbox and smoothing input, so any change redraws the whole chart.
        /// </summary>
        private void aCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            RefreshGraphs();
        }
        private void fileButton_Click(object sender, EventArgs e)
        {
            var abutton = (Button)sender;
            // The button text is the file name used as the key in fits, so the lookup finds the
            // file that created the button.
            ProcessFIT aFit = fits[abutton.Text];
            MessageBox.Show(aFit.summary);
        }

    }
}
