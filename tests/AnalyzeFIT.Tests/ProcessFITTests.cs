/*
 * Decodes the sample and case files through ProcessFIT and checks its time series, maxima, derived
 * channels, summary text, clipboard copy and errors. Expected values come from how the sample
 * files were written, so changing those files means changing these numbers.
 */
using System;
using System.Linq;
using Xunit;

// The window tests drive Windows Forms controls, which want one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AnalyzeFIT.Tests
{
	public class ProcessFITTests
	{
		[Fact]
		public void DecodesRideAsMakeSamplesWroteIt()
		{
			ProcessFIT ride = new ProcessFIT("samples/ride.fit");

			DateTime start = new DateTime(2026, 6, 1, 8, 0, 0, DateTimeKind.Utc);
			Assert.Equal(120, ride.TimeStamps.Count);
			Assert.Equal(start, ride.TimeStamps[0]);
			Assert.Equal(start.AddSeconds(119), ride.TimeStamps[119]);
			Assert.Equal(start, ride.StartTime);
			Assert.Equal(120, ride.data["HeartRate"][0]);
			Assert.All(ride.data["HeartRate"].Skip(10).Take(5), Assert.Null);
			Assert.Equal(145, ride.maximums["HeartRate"]);
			Assert.Equal(8, ride.data["Speed"][0]);
			Assert.Equal(100, ride.data["Altitude"][0]);
			Assert.Equal(55 + 10 * Math.Cos(1 / 25.0), ride.data["SmO2 Sensor on Left Leg IQ"][1].Value, 4);
			Assert.Equal(13, ride.data["THb Sensor on Left Leg IQ"][0].Value, 4);
			Assert.False(ride.data.ContainsKey("Distance"));
			// Distance is kept out of data and lives in DistanceMeters. Its first 8 m matches a
			// speed of 8 m/s over one second.
			Assert.Equal(8, ride.DistanceMeters[0]);

			Assert.Contains("FileIdHandler: Received FileId Mesg with global ID#0", ride.summary);
			Assert.Contains("SerialNumber 1234567", ride.summary);
			Assert.Contains("FriendlyName \"Sample Rider\"", ride.summary);
			Assert.Contains("Age 42", ride.summary);
			Assert.Contains("Weight  72.5", ride.summary);
			Assert.Contains("DeviceInfoHandler: Received DeviceInfo Mesg", ride.summary);
			Assert.Contains("Strokes 2500", ride.summary);
			Assert.Contains("Message Record count 120", ride.summary);
			Assert.Contains("Field HeartRate count 235", ride.summary);
			Assert.Contains("Field Developer field SmO2 Sensor on Left Leg (%) count 120", ride.summary);
			Assert.Contains("Steps 5000", new ProcessFIT("samples/run.fit").summary);

			// Each value of an array field gets a series; a series that starts late, and distance,
			// hold nulls for the earlier timestamps.
			ProcessFIT arrays = new ProcessFIT("cases/arrays.fit");
			// An array field splits into one series per value: the field's own name, then the name
			// with "_1" appended. A field with no profile name is keyed by "unknown_" and its
			// field number.
			Assert.Equal(new double?[] { 120, 121 }, arrays.data["HeartRate"]);
			Assert.Equal(new double?[] { 7, 9 }, arrays.data["unknown_69"]);
			Assert.Equal(new double?[] { 142, 141 }, arrays.data["unknown_69_1"]);
			Assert.Equal(new double?[] { 40, 41 }, arrays.data["Pedal Force IQ"]);
			Assert.Equal(new double?[] { 42, 43 }, arrays.data["Pedal Force IQ_1"]);
			ProcessFIT gaps = new ProcessFIT("cases/gaps.fit");
			// gaps.fit starts this series one record late, so index 0 is null rather than absent.
			Assert.Equal(new double?[] { null, 12, 10 }, gaps.data["TotalHemoglobinConc"]);
			Assert.Equal(new double?[] { null, 5, 10 }, gaps.DistanceMeters);
		}

		[Fact]
		public void EnrichDerivesSlopeAndHemoglobin()
		{
			ProcessFIT ride = new ProcessFIT("samples/ride.fit");

			double smo2 = ride.data["SaturatedHemoglobinPercent"][0].Value / 100;
			double thb = ride.data["TotalHemoglobinConc"][0].Value;
			Assert.Equal(smo2 * thb, ride.data["O2Hb"][0].Value, 6);
			Assert.Equal((1 - smo2) * thb, ride.data["HHb"][0].Value, 6);
			Assert.Equal(120, ride.data["O2Hb Sensor on Left Leg IQ"].Count);
			Assert.Equal(120, ride.data["HHb Sensor on Left Leg IQ"].Count);
			// Altitude 100 + 20 sin(i / 30) over about 8 m a second: up, then down past i = 47.
			Assert.Null(ride.data["Slope"][0]);
			// Average skips nulls. The rise per second is (20 / 30) cos(i / 30) over about 8 m,
			// which starts near 8.3%. Averaging cos over 0 to 1 rad gives sin 1 ≈ 0.84, so the
			// first 30 average about 7%.
			Assert.InRange(ride.data["Slope"].Take(30).Average().Value, 4, 10);
			// Over records 60 to 89, the cosine averages sin 3 − sin 2 ≈ −0.77, which gives about
			// −6.4%.
			Assert.InRange(ride.data["Slope"].Skip(60).Take(30).Average().Value, -10, -4);

			// Records lacking either input get null; a sensor without its THb twin is not split.
			ProcessFIT gaps = new ProcessFIT("cases/gaps.fit");
			// Record 1 has THb 12 and O2Hb 3, so saturation is 25%: 0.25 × 12 = 3 and 0.75 × 12 =
			// 9.
			Assert.Equal(new double?[] { null, 3, null }, gaps.data["O2Hb"]);
			Assert.Equal(new double?[] { null, 9, null }, gaps.data["HHb"]);
			Assert.False(gaps.data.ContainsKey("O2Hb Sensor on Right Leg IQ"));
		}

		[Fact]
		public void RefusesMissingAndCorruptFiles()
		{
			// Assert.Throws needs the exact type, so ProcessFIT must throw a plain Exception here
			// and not a subclass.
			Exception missing = Assert.Throws<Exception>(() => new ProcessFIT("samples/none.fit"));
			Assert.Equal("File samples/none.fit not found", missing.Message);
			Exception bad = Assert.Throws<Exception>(() => new ProcessFIT("samples/bad.fit"));
			Assert.Equal("Integrity Check Failed", bad.Message);
		}

		[Fact]
		public void GetSummaryListsEveryFieldInKeyOrder()
		{
			string listing = new ProcessFIT("samples/ride.fit").GetSummary();

			// Trimming the final newline keeps Split from yielding an empty last line, which would
			// otherwise count toward the distinct check.
			string[] lines = listing.TrimEnd('\n').Split('\n');
			Assert.Contains(lines, l => l.StartsWith("Field 1 Index 0 (\"Manufacturer\" Field #1)"));
			Assert.Contains(lines, l => l.StartsWith("DevField 0 Index 0 (\"SmO2 Sensor on Left Leg\" Field #0)"));
			Assert.Equal(lines.Length, lines.Distinct().Count());
			// GetSummary is expected to leave its listing on the clipboard as well as return it.
			Assert.Equal(listing, System.Windows.Forms.Clipboard.GetText());
		}
	}
}
