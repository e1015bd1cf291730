/*
 * Decodes a FIT file with the Dynastream SDK inside the constructor and turns its Record messages
 * into per-field time series that share one timestamp axis, plus per-field minimums and maximums.
 * The SDK decoder feeds a MesgBroadcaster: OnMesg and OnMesg_debug see every message, while typed
 * handlers write FileId, UserProfile, DeviceInfo and Monitoring details to a text summary and
 * OnRecordMessage tallies messages and fields. After decoding, the tallies are appended to the
 * summary and Enrich derives Slope and O2Hb/HHb series from the collected data. Callers read the
 * public fields once the constructor has returned.
 */
using Dynastream.Fit;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace AnalyzeFIT
{
	public class ProcessFIT
	{
		/// <summary>
		/// Name of the file without its directory, while path keeps the string passed to the
		/// constructor.
		/// </summary>
		public string file;
		public string path;
		/// <summary>
		/// Snapshot of SummaryFile taken at the end of the constructor, after the message and field
		/// counts are appended.
		/// </summary>
		public string summary;

		/// <summary>
		/// Set from the FileId TimeCreated field in OnMesg and passed to Utils.Slope by
		/// EnrichAltitude.
		/// </summary>
		public System.DateTime StartTime;

		/// <summary>
		/// Collects notes from OnMesg and a line per message from OnMesg_debug.
		/// </summary>
		private StringBuilder debug = new StringBuilder();
		/// <summary>
		/// Filled by the typed handlers and the counts loop, then copied into summary.
		/// </summary>
		private StringWriter SummaryFile = new StringWriter();
		/// <summary>
		/// Holds the first description seen for each field position, value index, name and number,
		/// sorted by that key. GetSummary joins the descriptions.
		/// </summary>
		private SortedDictionary<string, string> DebugAnalysis = new SortedDictionary<string, string>();

		/// <summary>
		/// Every series has one entry per timestamp: one first seen at record k starts with k nulls,
		/// so index i belongs to TimeStamps[i].
		/// </summary>
		public Dictionary<string, List<double?>> data = new Dictionary<string, List<double?>>();
		public List<double?> DistanceMeters = new List<double?>();
		public List<System.DateTime> TimeStamps = new List<System.DateTime>();
		/// <summary>
		/// Start at double.MaxValue and double.MinValue and narrow as non-null values arrive. A
		/// series that never gets a value keeps those bounds. The Enrich methods overwrite some
		/// entries with fixed or derived ranges.
		/// </summary>
		public Dictionary<string, double> minimums = new Dictionary<string, double>();
		public Dictionary<string, double> maximums = new Dictionary<string, double>(); 


		//Out parser records:
		private List<string> ParserMasterFields = new List<string>();
		/// <summary>
		/// Last Timestamp read from a Record. It is not reset between records, so it stays null
		/// only until the first timestamp is seen. ParserMasterFields keeps, in first-seen order,
		/// every value name met in any Record.
		/// </summary>
		private System.DateTime? ScratchTimestamp = null;
		/// <summary>
		/// Values of the Record being parsed, keyed by value name. OnMesg clears it once the Record
		/// is finished.
		/// </summary>
		private Dictionary<string, double> ParserRecord = new Dictionary<string, double>();

		// To help debug/annotate
		Stopwatch Overall = new Stopwatch();
		/// <summary>
		/// Each stopwatch is started and stopped around one handler, so its elapsed time adds up
		/// over all calls.
		/// </summary>
		Stopwatch Sub_Enrich = new Stopwatch();
		Stopwatch Sub_OnMesg = new Stopwatch();
		Stopwatch Sub_OnFileIDMesg = new Stopwatch();
		Stopwatch Sub_OnMesgDefinition = new Stopwatch();
		Stopwatch Sub_OnUserProfileMesg = new Stopwatch();
		Stopwatch Sub_OnMonitoringMessage = new Stopwatch();
		Stopwatch Sub_OnDeviceInfoMessage = new Stopwatch();
		Stopwatch Sub_OnRecordMessage = new Stopwatch();

		/// <summary>
		/// Only OnRecordMessage increments this, so it counts Record messages alone.
		/// </summary>
		private Dictionary<string, int> MessageCounts = new Dictionary<string, int>();
		/// <summary>
		/// Takes names from OnMesg (one per field per Record, not per value), from the profile
		/// names in WriteFieldWithOverrides, and from the developer labels in WriteDeveloperFields.
		/// </summary>
		private Dictionary<string, int> FieldCounts = new Dictionary<string, int>();

		/// <summary>
		/// Does all the decoding and enrichment, so a built object is complete. Throws if the file
		/// does not exist or fails the FIT checks.
		/// </summary>
		public ProcessFIT(string filename)
		{
			Overall.Start();
			if (!File.Exists(filename))
			{
				throw new Exception("File " + filename + " not found");
			}
			path = filename;
			file = new FileInfo(filename).Name;


			using (FileStream fitSource = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{

				Decode decode = new Decode();
				MesgBroadcaster mesgBroadcaster = new MesgBroadcaster();


				// Decoded messages and definitions go to the broadcaster, which raises the general
				// MesgEvent for every message and the typed events by message kind.
				decode.MesgEvent += new MesgEventHandler(mesgBroadcaster.OnMesg);
				decode.MesgDefinitionEvent += new MesgDefinitionEventHandler(mesgBroadcaster.OnMesgDefinition);
				mesgBroadcaster.MesgEvent += new MesgEventHandler(OnMesg);
				mesgBroadcaster.MesgEvent += new MesgEventHandler(OnMesg_debug);

				mesgBroadcaster.FileIdMesgEvent += new MesgEventHandler(OnFileIDMesg);
				mesgBroadcaster.UserProfileMesgEvent += new MesgEventHandler(OnUserProfileMesg);
				mesgBroadcaster.MonitoringMesgEvent += new MesgEventHandler(OnMonitoringMessage);
				mesgBroadcaster.DeviceInfoMesgEvent += new MesgEventHandler(OnDeviceInfoMessage);
				mesgBroadcaster.RecordMesgEvent += new MesgEventHandler(OnRecordMessage);

				// Both the header check and the integrity check must pass before the file is read.
				bool status = decode.IsFIT(fitSource);
				status &= decode.CheckIntegrity(fitSource);

				if (status)
				{
					decode.Read(fitSource);
				}
				else
				{
					try
					{
						// This is a plain Exception, not a FitException, so the catch below does
						// not take it and it reaches the caller with this message.
						throw new Exception("Integrity Check Failed");
					}
					catch (FitException ex)
					{
						// Process exception if desired
						throw new Exception("Caught FitException: " + ex.Message);
					}
				}

				fitSource.Close();
			}
			// Written after decoding, so the counts follow the handler lines in the summary.
			foreach (KeyValuePair<string, int> M in MessageCounts)
				SummaryFile.WriteLine("Message " + M.Key + " count " + M.Value);
			foreach (KeyValuePair<string, int> M in FieldCounts)
				SummaryFile.WriteLine("Field " + M.Key + " count " + M.Value);

			summary = SummaryFile.ToString();
			Enrich();
			Overall.Stop();
		}

		/// <summary>
		/// Joins the debug descriptions in key order, one per line. It copies them to the clipboard
		/// only when there is at least one, and returns an empty string otherwise.
		/// </summary>
		public string GetSummary()
		{
			string Unknowns = "";
			foreach (KeyValuePair<string, string> kvp in DebugAnalysis)
			{
				Unknowns += kvp.Value + "\n";
			}
			if (Unknowns.Length > 0)
				Clipboard.SetText(Unknowns);
			return Unknowns;
		}

		/// <summary>
		/// Parses each value of a Record into ParserRecord. Once all fields are read, it appends
		/// one row across every known series for that record. For a FileId message it only takes
		/// StartTime.
		/// </summary>
		private void OnMesg(object sender, MesgEventArgs e)
		{
			Sub_OnMesg.Start();
			string MesgName = e.mesg.Name;
			foreach (var field in e.mesg.Fields)
			{
				string fieldName = field.GetName();
				// An unknown field gets its field number appended, so two unknown fields in one
				// message get different names.
				if (fieldName.ToLower() == "unknown")
				{
					fieldName = fieldName + "_" + field.Num;
				}

				for (int i = 0; i < field.GetNumValues(); i++)
				{
					string value = field.GetValue(i).ToString();
					if (MesgName == "FileId")
					{
						if (fieldName == "TimeCreated")
						{
							// The value string is parsed back to the uint FIT time, which the SDK
							// DateTime converts to a System.DateTime.
							Dynastream.Fit.DateTime time = new Dynastream.Fit.DateTime(uint.Parse(value));
							StartTime = time.GetDateTime();
						}
					}
					if (MesgName == "Record")
					{
						if (fieldName == "Timestamp")
						{
							Dynastream.Fit.DateTime when = new Dynastream.Fit.DateTime(uint.Parse(value));
							ScratchTimestamp = when.GetDateTime();
						}
						else
						{
							Increment(FieldCounts, fieldName);

							double result = double.Parse(value);
							// A field with more than one value keys each value after the first by its
							// index (HeartRate_1), so no name repeats within a record.
							string valueName = i == 0 ? fieldName : fieldName + "_" + i;
							// Dictionary.Add throws if a name repeats within one record.
							ParserRecord.Add(valueName, result);
							if (!ParserMasterFields.Contains(valueName)) ParserMasterFields.Add(valueName);
						}
					}
				}
			}
			foreach (var field in e.mesg.DeveloperFields)
			{
				string fieldName = field.GetName();
				if (fieldName.ToLower() == "unknown")
				{
					fieldName = fieldName + "_" + field.Num;
				}
				// The suffix keeps developer field names apart from standard field names with the
				// same text.
				fieldName += " IQ";

				for (int i = 0; i < field.GetNumValues(); i++)
				{
					string value = field.GetValue(i).ToString();
					if (MesgName == "Record")
					{
						double result = double.Parse(value);
						string valueName = i == 0 ? fieldName : fieldName + "_" + i;
						ParserRecord.Add(valueName, result);
						if (!ParserMasterFields.Contains(valueName)) ParserMasterFields.Add(valueName);
					}
				}
			}
			// A Record with no timestamp so far adds no row and grows no series, but its values
			// are still discarded by the Clear below.
			if (MesgName == "Record")
			{
				if (ScratchTimestamp != null)
				{
					TimeStamps.Add(ScratchTimestamp.Value);
					// Every known field gets an entry for every timestamped record, null when
					// absent, which keeps each series as long as TimeStamps.
					foreach (string key in ParserMasterFields)
					{
						double? value = null;
						if (ParserRecord.ContainsKey(key)) value = ParserRecord[key];

						if (key == "Distance")
						{
							// Like every series, distance starts with a null for each earlier timestamp.
							if (DistanceMeters.Count == 0) DistanceMeters.AddRange(new double?[TimeStamps.Count - 1]);
							DistanceMeters.Add(value);
						}
						else
						{
							if (!data.ContainsKey(key))
							{
								data.Add(key, new List<double?>(new double?[TimeStamps.Count - 1]));
								// Bounds start at the extremes, so the first real value becomes
								// both the minimum and the maximum.
								minimums.Add(key, double.MaxValue);
								maximums.Add(key, double.MinValue);
							}
							if (ParserRecord.ContainsKey(key))
							{
								data[key].Add(value);
								if (value != null)
								{
									minimums[key] = Math.Min(minimums[key], value.Value);
									maximums[key] = Math.Max(maximums[key], value.Value);
								}
							}
							else
							{
								data[key].Add(null);
							}
						}
					}
				}
				else debug.Append("No timestamp");

				ParserRecord.Clear();
			}
			if (ParserRecord.Count > 0)
			{
				debug.Append("record full");
			}
			Sub_OnMesg.Stop();
		}

		/// <summary>
		/// Records one description per distinct key, so a repeated field layout adds nothing new.
		/// The key includes the field's position, so the same field at another position adds
		/// another entry.
		/// </summary>
		private void OnMesg_debug(object sender, MesgEventArgs e)
		{
			debug.Append(string.Format("OnMesg: Received Mesg with global ID#{0}, its name is {1}", e.mesg.Num, e.mesg.Name));
			debug.Append("\n");

			int fieldIndex = 0;
			foreach (var field in e.mesg.Fields)
			{
				for (int i = 0; i < field.GetNumValues(); i++)
				{
					string s = string.Format("Field {0} Index {1} (\"{2}\" Field #{4}) Value: {3} (raw value {5})", fieldIndex, i, field.GetName(), field.GetValue(i), field.Num, field.GetRawValue(i));
					string key = "Field:" + fieldIndex + ", value:" + i + ", name:" + field.GetName() + field.Num;
					if (!DebugAnalysis.ContainsKey(key))
					{
						DebugAnalysis.Add(key, s);
					}
				}
				fieldIndex++;
			}
			foreach (var field in e.mesg.DeveloperFields)
			{
				for (int i = 0; i < field.GetNumValues(); i++)
				{
					string s = string.Format("DevField {0} Index {1} (\"{2}\" Field #{4}) Value: {3} (raw value {5})", 0, i, field.GetName(), field.GetValue(i), field.Num, field.GetRawValue(i));
					// fieldIndex is not advanced in this loop, so every developer field key uses
					// the position after the last regular field.
					string key = "Field:" + fieldIndex + ", value:" + i + ", name:" + field.GetName() + field.Num;

					if (!DebugAnalysis.ContainsKey(key))
					{
						DebugAnalysis.Add(key, s);
					}
				}
			}
		}


		/// <summary>
		/// Each typed handler casts the message to its SDK type. It writes an error line to the
		/// summary if the SDK throws a FitException while reading values.
		/// </summary>
		private void OnFileIDMesg(object sender, MesgEventArgs e)
		{
			Sub_OnFileIDMesg.Start();
			// The format puts the message name at {1} and the global number at {0}.
			SummaryFile.WriteLine("FileIdHandler: Received {1} Mesg with global ID#{0}", e.mesg.Num, e.mesg.Name);
			FileIdMesg myFileIDMsg = (FileIdMesg)e.mesg;

			try
			{
				SummaryFile.WriteLine("\tType: {0}", myFileIDMsg.GetType());
				SummaryFile.WriteLine("\tManufacturer: {0}", myFileIDMsg.GetManufacturer());
				SummaryFile.WriteLine("\tProduct: {0}", myFileIDMsg.GetProduct());
				SummaryFile.WriteLine("\tSerialNumber {0}", myFileIDMsg.GetSerialNumber());
				SummaryFile.WriteLine("\tNumber {0}", myFileIDMsg.GetNumber());
				SummaryFile.WriteLine("\tTimeCreated {0}", myFileIDMsg.GetTimeCreated());
			}
			catch (FitException ex)
			{
				SummaryFile.WriteLine("\tOnFileIDMesg Error {0}", ex.Message);
				SummaryFile.WriteLine("\t{0}", ex.InnerException);
			}
			Sub_OnFileIDMesg.Stop();
		}

		private void OnUserProfileMesg(object sender, MesgEventArgs e)
		{
			Sub_OnUserProfileMesg.Start();
			SummaryFile.WriteLine("UserProfileHandler: Received {1} Mesg, it has global ID#{0}", e.mesg.Num, e.mesg.Name);
			UserProfileMesg myUserProfileMesg = (UserProfileMesg)e.mesg;
			try
			{
				string FriendlyName;
				try
				{
					// If the SDK throws ArgumentNullException for the friendly name, an empty
					// string is written instead.
					FriendlyName = myUserProfileMesg.GetFriendlyNameAsString();
				}
				catch (ArgumentNullException)
				{
					FriendlyName = ""; // Catch bug in SDK 9.50 Beta
				}
				SummaryFile.WriteLine("\tFriendlyName \"{0}\"", FriendlyName);
				SummaryFile.WriteLine("\tGender {0}", myUserProfileMesg.GetGender().ToString());
				SummaryFile.WriteLine("\tAge {0}", myUserProfileMesg.GetAge());
				SummaryFile.WriteLine("\tWeight  {0}", myUserProfileMesg.GetWeight());
			}
			catch (FitException ex)
			{
				SummaryFile.WriteLine("\tOnUserProfileMesg Error {0}", ex.Message);
				SummaryFile.WriteLine("\t{0}", ex.InnerException);
			}
			Sub_OnUserProfileMesg.Stop();
		}

		private void OnDeviceInfoMessage(object sender, MesgEventArgs e)
		{
			Sub_OnDeviceInfoMessage.Start();
			SummaryFile.WriteLine("DeviceInfoHandler: Received {1} Mesg, it has global ID#{0}", e.mesg.Num, e.mesg.Name);
			DeviceInfoMesg myDeviceInfoMesg = (DeviceInfoMesg)e.mesg;
			try
			{
				SummaryFile.WriteLine("\tTimestamp  {0}", myDeviceInfoMesg.GetTimestamp());
				SummaryFile.WriteLine("\tBattery Status{0}", myDeviceInfoMesg.GetBatteryStatus());
			}
			catch (FitException ex)
			{
				SummaryFile.WriteLine("\tOnDeviceInfoMesg Error {0}", ex.Message);
				SummaryFile.WriteLine("\t{0}", ex.InnerException);
			}
			Sub_OnDeviceInfoMessage.Stop();
		}

		private void OnMonitoringMessage(object sender, MesgEventArgs e)
		{
			Sub_OnMonitoringMessage.Start();
			SummaryFile.WriteLine("MonitoringHandler: Received {1} Mesg, it has global ID#{0}", e.mesg.Num, e.mesg.Name);
			MonitoringMesg myMonitoringMesg = (MonitoringMesg)e.mesg;
			try
			{
				SummaryFile.WriteLine("\tTimestamp  {0}", myMonitoringMesg.GetTimestamp());
				SummaryFile.WriteLine("\tActivityType {0}", myMonitoringMesg.GetActivityType());
				ActivityType? activityType = myMonitoringMesg.GetActivityType();
				// Running and Walking print steps, Cycling and Swimming print strokes. Any other
				// type, including a missing one, prints cycles.
				switch (activityType)
				{
					case ActivityType.Running:
					case ActivityType.Walking:
						SummaryFile.WriteLine("\tSteps {0}", myMonitoringMesg.GetSteps());
						break;
					case ActivityType.Cycling:
					case ActivityType.Swimming:
						SummaryFile.WriteLine("\tStrokes {0}", myMonitoringMesg.GetStrokes());
						break;
					default:
						SummaryFile.WriteLine("\tCycles {0}", myMonitoringMesg.GetCycles());
						break;
				}
			}
			catch (FitException ex)
			{
				SummaryFile.WriteLine("\tOnDeviceInfoMesg Error {0}", ex.Message);
				SummaryFile.WriteLine("\t{0}", ex.InnerException);
			}
			Sub_OnMonitoringMessage.Stop();
		}

		/// <summary>
		/// The first call for a key creates it at 0 and then raises it to 1.
		/// </summary>
		private void Increment(Dictionary<string, int> counter, string key)
		{
			if (!counter.ContainsKey(key)) counter.Add(key, 0);
			counter[key]++;
		}

		/// <summary>
		/// The four field names come from the FIT profile, not from the message. Each Record
		/// therefore counts them whether or not the message carries those fields.
		/// </summary>
		private void OnRecordMessage(object sender, MesgEventArgs e)
		{
			Sub_OnRecordMessage.Start();
			Increment(MessageCounts, e.mesg.Name);

			RecordMesg myRecordMesg = (RecordMesg)e.mesg;
			WriteFieldWithOverrides(myRecordMesg, RecordMesg.FieldDefNum.HeartRate);
			WriteFieldWithOverrides(myRecordMesg, RecordMesg.FieldDefNum.Cadence);
			WriteFieldWithOverrides(myRecordMesg, RecordMesg.FieldDefNum.Speed);
			WriteFieldWithOverrides(myRecordMesg, RecordMesg.FieldDefNum.Distance);
			WriteDeveloperFields(myRecordMesg);
			Sub_OnRecordMessage.Stop();
		}

		/// <summary>
		/// Writes the provided developer fields
		/// </summary>
		/// <param name="mesg"></param>
		private void WriteDeveloperFields(Mesg mesg)
		{
			// Counts developer fields that hold at least one value. A defined field is labelled by
			// its name and, if known, its units, and an undefined one by its number.
			foreach (var field in mesg.DeveloperFields)
			{
				if (field.GetNumValues() <= 0)
				{
					continue;
				}

				string fieldName;
				if (field.IsDefined)
				{
					fieldName = "Developer field " + field.Name;
					if (field.Units != null)
					{
						fieldName += " (" + field.Units + ")";
					}
				}
				else
				{
					fieldName = "Undefined Field " + field.Num;
				}

				Increment(FieldCounts, fieldName);
			}
		}

		private void WriteFieldWithOverrides(Mesg mesg, byte fieldNumber)
		{
			// Profile.GetField looks up the field definition for this message number, so the
			// counted name is the profile's name.
			Dynastream.Fit.Field field = Profile.GetField(mesg.Num, fieldNumber);

			if (field == null)
			{
				return;
			}

			Increment(FieldCounts, field.GetName());
		}

		/// <summary>
		/// Runs after decoding, when every series has one entry per timestamp. Each step adds new
		/// keys to data.
		/// </summary>
		private void Enrich()
		{
			Sub_Enrich.Start();

			EnrichSmO2();
			EnrichAltitude();
			Sub_Enrich.Stop();
		}

		private void EnrichAltitude()
		{
			string AltitudeKey = "Altitude";
			string SlopeKey = "Slope";
			if (data.ContainsKey(AltitudeKey))
			{
				List<double?> Altitude = data[AltitudeKey];
				// Slope is computed from distance and altitude along TimeStamps, using StartTime
				// as the reference.
				List<double?> Slope = Utils.Slope(DistanceMeters, Altitude, TimeStamps, StartTime);
				data.Add(SlopeKey, Slope);
				minimums[SlopeKey] = -100.0;
				maximums[SlopeKey] = 100.0;
				double minimum = double.MaxValue;
				double maximum = double.MinValue;
				// The final range comes from the non-null slopes. If all slopes are null, the
				// range stays at MaxValue/MinValue.
				foreach (double? s in Slope)
				{
					if (s != null)
					{
						minimum = Math.Min(s.Value, minimum);
						maximum = Math.Max(s.Value, maximum);
					}
				}
				minimums[SlopeKey] = minimum;
				maximums[SlopeKey] = maximum;
			}
		}

		/// <summary>
		/// Splits SmO2 into O2Hb and HHb for the main pair and for each sensor pair whose THb
		/// series exists.
		/// </summary>
		private void EnrichSmO2()
		{
			string SmO2Key = "SaturatedHemoglobinPercent";
			string THbKey = "TotalHemoglobinConc";
			if (data.ContainsKey(SmO2Key) && data.ContainsKey(THbKey))
			{
				EnrichSmO2(data[SmO2Key], data[THbKey], SmO2Key, THbKey, "O2Hb", "HHb");
			}

			// The keys are gathered first because EnrichSmO2 adds to data, and adding to a
			// Dictionary while enumerating it throws.
			List<string> SmO2SensorKeys = new List<string>();
			foreach (KeyValuePair<string, List<double?>> kvp in data)
			{
				if (kvp.Key.Contains("SmO2 Sensor"))
				{
					SmO2SensorKeys.Add(kvp.Key);
				}
			}
			foreach (string key in SmO2SensorKeys)
			{
				// Each sensor's SmO2 series is split only where a THb series has the same name.
				string thbKey = key.Replace("SmO2", "THb");
				// Replace changes every occurrence, so a key "A SmO2 Sensor B" yields "A O2Hb
				// Sensor B" and "A HHb Sensor B".
				string o2hbKey = key.Replace("SmO2", "O2Hb");
				string hhbKey = key.Replace("SmO2", "HHb");
				if (data.ContainsKey(thbKey)) EnrichSmO2(data[key], data[thbKey], key, thbKey, o2hbKey, hhbKey);
			}
		}

		/// <summary>
		/// Splits total hemoglobin by saturation. For example, SmO2 60 and THb 12 give smo2 0.6,
		/// O2Hb 0.6×12 = 7.2 and HHb 0.4×12 = 4.8. The SmO2 range is fixed at 0 to 100.
		/// </summary>
		private void EnrichSmO2(List<double?> smo2_list, List<double?> thb_list, string smo2_key, string thb_key, string O2Hb_key, string HHb_key)
		{
			data.Add(O2Hb_key, new List<double?>());
			data.Add(HHb_key, new List<double?>());
			minimums[smo2_key] = 0;
			maximums[smo2_key] = 100;
			double minimum = double.MaxValue;
			// Both lists hold one entry per timestamp, so index i is the same record in each.
			for (int i = 0; i < smo2_list.Count; i++)
			{
				// Rows where either input is null get null, so the derived lists stay aligned with
				// TimeStamps.
				if (smo2_list[i] != null && thb_list[i] != null)
				{
					double smo2 = smo2_list[i].Value / 100.0;
					double thb = thb_list[i].Value;
					double O2Hb = smo2 * thb;
					double HHb = (1 - smo2) * thb;
					data[O2Hb_key].Add(O2Hb);
					data[HHb_key].Add(HHb);
					minimum = Math.Min(minimum, O2Hb);
					minimum = Math.Min(minimum, HHb);
				}
				else
				{
					data[O2Hb_key].Add(null);
					data[HHb_key].Add(null);
				}
			}
			// The floors of THb and both derived series are fixed at 0. Both derived maximums copy
			// the THb maximum, which bounds each part when SmO2 lies between 0 and 100.
			minimum = 0.0;
			minimums[thb_key] = minimum;
			minimums[O2Hb_key] = minimum;
			minimums[HHb_key] = minimum;
			maximums[O2Hb_key] = maximums[thb_key];
			maximums[HHb_key] = maximums[thb_key];
		}


	}
}
