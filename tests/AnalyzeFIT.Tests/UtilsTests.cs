/*
 * Unit tests for the Utils helpers: windowed smoothing of nullable series, least-squares line
 * fitting with R², and grade from distance and altitude series, each checked against hand-worked
 * values.
 */
using System;
using System.Collections.Generic;
using Xunit;
using ZedGraph;

namespace AnalyzeFIT.Tests
{
	public class UtilsTests
	{
		[Fact]
		public void SmoothAveragesIntoANewListAndKeepsNulls()
		{
			List<double?> stored = new List<double?> { 0, 3, null, 3 };

			List<double?> unchanged = stored;
			// Smooth takes the list by ref; a window of 0 must leave the values equal to the
			// input.
			Utils.Smooth(ref unchanged, 0);
			Assert.Equal(stored, unchanged);

			List<double?> smoothed = stored;
			Utils.Smooth(ref smoothed, 2);
			// Stored still holding its values proves Smooth assigns a new list through the ref
			// rather than editing the caller's one.
			Assert.Equal(new List<double?> { 0, 3, null, 3 }, stored);
			Assert.Equal(0, smoothed[0].Value, 3);
			Assert.Equal(1, smoothed[1].Value, 3);
			Assert.Null(smoothed[2]);
			Assert.Equal(1.667, smoothed[3].Value, 3);
		}

		[Fact]
		public void LinearRegressionFitsTheLineAndItsR2()
		{
			// These points lie exactly on y = 2x + 1, so slope, intercept and R² match to nine
			// digits.
			Utils.LinearRegression(new PointPairList(new double[] { 0, 1, 2, 3 }, new double[] { 1, 3, 5, 7 }),
				out double RSquare, out double Intercept, out double Slope);
			Assert.Equal(2, Slope, 9);
			Assert.Equal(1, Intercept, 9);
			Assert.Equal(1, RSquare, 9);

			Utils.LinearRegression(new PointPairList(new double[] { 0, 1, 2, 3 }, new double[] { 1, 4, 4, 8 }),
				out RSquare, out Intercept, out Slope);
			// Scattered points give an imperfect fit, so R² falls below 1.
			Assert.InRange(RSquare, 0.5, 0.99);
		}

		[Fact]
		public void SlopeIsGradeOverTheDistanceCovered()
		{
			DateTime start = new DateTime(2026, 6, 1);
			List<DateTime> times = new List<DateTime> { start, start.AddSeconds(1), start.AddSeconds(2) };

			// Altitude rises 1 over 10 distance units, then 2 over 10, giving grades 10 and 20;
			// the first point has no predecessor, so null.
			Assert.Equal(new List<double?> { null, 10, 20 },
				Utils.Slope(new List<double?> { 0, 10, 20 }, new List<double?> { 100, 101, 103 }, times, start));
			// Missing values and a distance that did not grow give null; a shorter altitude series
			// lines up with the end of the distances.
			Assert.Equal(new List<double?> { null, null, null, 20 },
				Utils.Slope(new List<double?> { 0, 5, 5, null, 15 }, new List<double?> { 100, 101, 102, 103 }, times, start));
		}
	}
}
