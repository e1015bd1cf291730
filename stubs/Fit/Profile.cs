// Stand-in for Garmin's FIT SDK (namespace Dynastream.Fit), which no registry here serves:
// the part of the FIT profile that AnalyzeFIT and its summary use.
using System.Collections.Generic;

namespace Dynastream.Fit
{
	public static class Profile
	{
		private static readonly Dictionary<ushort, string> MesgNames = new Dictionary<ushort, string>
		{
			{ 0, "FileId" }, { 3, "UserProfile" }, { 20, "Record" }, { 23, "DeviceInfo" },
			{ 55, "Monitoring" }, { 206, "FieldDescription" }, { 207, "DeveloperDataId" }
		};

		/// <summary>
		/// Field name, scale and offset by message number and field number.
		/// </summary>
		private static readonly Dictionary<int, Field> Fields = new Dictionary<int, Field>();

		static Profile()
		{
			AddFields(0, "Type", "Manufacturer", "Product", "SerialNumber", "TimeCreated", "Number");
			AddFields(3, "FriendlyName", "Gender", "Age");
			AddField(3, 4, "Weight", 10);
			AddFields(20, "PositionLat", "PositionLong");
			AddField(20, 2, "Altitude", 5, 500);
			AddField(20, 3, "HeartRate");
			AddField(20, 4, "Cadence");
			AddField(20, 5, "Distance", 100);
			AddField(20, 6, "Speed", 1000);
			AddField(20, 7, "Power");
			AddField(20, 13, "Temperature");
			AddField(20, 54, "TotalHemoglobinConc", 100);
			AddField(20, 57, "SaturatedHemoglobinPercent", 10);
			AddField(23, 11, "BatteryStatus");
			AddField(55, 3, "Cycles", 2);
			AddField(55, 5, "ActivityType");
			AddFields(206, "DeveloperDataIndex", "FieldDefinitionNumber", "FitBaseTypeId", "FieldName");
			AddField(206, 6, "Scale");
			AddField(206, 7, "Offset");
			AddField(206, 8, "Units");
			AddField(207, 3, "DeveloperDataIndex");
			foreach (ushort mesgNum in new ushort[] { 20, 23, 55 })
				AddField(mesgNum, 253, "Timestamp");
		}

		/// <summary>
		/// Names fields 0, 1, 2... of a message in order.
		/// </summary>
		private static void AddFields(ushort mesgNum, params string[] names)
		{
			for (byte num = 0; num < names.Length; num++)
				AddField(mesgNum, num, names[num]);
		}

		private static void AddField(ushort mesgNum, byte num, string name, double scale = 1, double offset = 0)
		{
			Fields.Add(mesgNum << 8 | num, new Field(name, num, scale, offset));
		}

		/// <summary>
		/// A new, empty field as the profile defines it, or null for a field it doesn't know.
		/// </summary>
		public static Field GetField(ushort mesgNum, byte fieldNum)
		{
			Field field;
			if (!Fields.TryGetValue(mesgNum << 8 | fieldNum, out field)) return null;
			return new Field(field.GetName(), fieldNum, field.scale, field.offset);
		}

		internal static Mesg CreateMesg(ushort num)
		{
			Mesg mesg = num == 0 ? new FileIdMesg() : num == 3 ? new UserProfileMesg()
				: num == 20 ? new RecordMesg() : num == 23 ? new DeviceInfoMesg()
				: num == 55 ? new MonitoringMesg() : new Mesg();
			mesg.Num = num;
			string name;
			mesg.Name = MesgNames.TryGetValue(num, out name) ? name : "unknown";
			return mesg;
		}
	}
}
