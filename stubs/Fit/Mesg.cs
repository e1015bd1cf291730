// Stand-in for Garmin's FIT SDK (namespace Dynastream.Fit), which no registry here serves:
// the decoded messages and fields, with only the members that AnalyzeFIT calls.
using System;
using System.Collections.Generic;

namespace Dynastream.Fit
{
	public class Field
	{
		internal string name;
		internal double scale;
		internal double offset;
		internal List<object> values = new List<object>();

		public byte Num { get; private set; }

		public Field(string name, byte num, double scale = 1, double offset = 0)
		{
			this.name = name;
			Num = num;
			this.scale = scale;
			this.offset = offset;
		}

		public string GetName()
		{
			return name;
		}

		public int GetNumValues()
		{
			return values.Count;
		}

		public object GetRawValue(int index)
		{
			return values[index];
		}

		/// <summary>
		/// The value with scale and offset applied (raw / scale - offset), text as it is.
		/// </summary>
		public object GetValue(int index)
		{
			object raw = values[index];
			if (raw is string || (scale == 1 && offset == 0)) return raw;
			return Convert.ToDouble(raw) / scale - offset;
		}
	}

	public class DeveloperField : Field
	{
		internal byte baseType = 13;

		public string Name { get { return name; } }
		public string Units { get; private set; }
		public bool IsDefined { get; private set; }

		/// <summary>
		/// Named by its FieldDescription message; without one it keeps raw bytes as "unknown".
		/// </summary>
		internal DeveloperField(Mesg description, byte num) : base("unknown", num)
		{
			if (description == null) return;
			IsDefined = true;
			name = (string)description.GetFieldValue(3);
			Units = (string)description.GetFieldValue(8);
			baseType = Convert.ToByte(description.GetFieldValue(2));
			scale = Convert.ToDouble(description.GetFieldValue(6) ?? 1);
			offset = Convert.ToDouble(description.GetFieldValue(7) ?? 0);
		}
	}

	public class Mesg
	{
		public ushort Num { get; internal set; }
		public string Name { get; internal set; }
		public List<Field> Fields = new List<Field>();
		public List<DeveloperField> DeveloperFields = new List<DeveloperField>();

		internal object GetFieldValue(byte num, bool raw = false)
		{
			Field field = Fields.Find(f => f.Num == num);
			if (field == null) return null;
			return raw ? field.GetRawValue(0) : field.GetValue(0);
		}

		protected T? Get<T>(byte num, bool raw = false) where T : struct
		{
			object value = GetFieldValue(num, raw);
			return value == null ? (T?)null : (T)Convert.ChangeType(value, typeof(T));
		}

		protected DateTime GetDateTime(byte num)
		{
			uint? seconds = Get<uint>(num);
			return seconds == null ? null : new DateTime(seconds.Value);
		}
	}

	public class FileIdMesg : Mesg
	{
		/// <summary>
		/// The file type (4 is an activity); hides object.GetType as the SDK does.
		/// </summary>
		public new byte? GetType() { return Get<byte>(0); }
		public ushort? GetManufacturer() { return Get<ushort>(1); }
		public ushort? GetProduct() { return Get<ushort>(2); }
		public uint? GetSerialNumber() { return Get<uint>(3); }
		public DateTime GetTimeCreated() { return GetDateTime(4); }
		public ushort? GetNumber() { return Get<ushort>(5); }
	}

	public class UserProfileMesg : Mesg
	{
		public string GetFriendlyNameAsString() { return (string)GetFieldValue(0); }
		public byte? GetGender() { return Get<byte>(1); }
		public byte? GetAge() { return Get<byte>(2); }
		public float? GetWeight() { return Get<float>(4); }
	}

	public class RecordMesg : Mesg
	{
		public static class FieldDefNum
		{
			public const byte Distance = 5;
			public const byte HeartRate = 3;
			public const byte Cadence = 4;
			public const byte Speed = 6;
		}
	}

	public class DeviceInfoMesg : Mesg
	{
		public DateTime GetTimestamp() { return GetDateTime(253); }
		public byte? GetBatteryStatus() { return Get<byte>(11); }
	}

	public enum ActivityType : byte
	{
		Running = 1,
		Cycling = 2,
		Swimming = 5,
		Walking = 6
	}

	public class MonitoringMesg : Mesg
	{
		public DateTime GetTimestamp() { return GetDateTime(253); }
		public ActivityType? GetActivityType() { return (ActivityType?)Get<byte>(5); }
		/// <summary>
		/// Field Cycles counts steps as they are and strokes or cycles in halves (scale 2).
		/// </summary>
		public uint? GetSteps() { return Get<uint>(3, true); }
		public float? GetStrokes() { return Get<float>(3); }
		public float? GetCycles() { return Get<float>(3); }
	}

	/// <summary>
	/// A FIT time: seconds since 1989-12-31 00:00 UTC.
	/// </summary>
	public class DateTime
	{
		private static readonly System.DateTime Epoch = new System.DateTime(1989, 12, 31, 0, 0, 0, DateTimeKind.Utc);
		private uint timeStamp;

		public DateTime(uint timeStamp)
		{
			this.timeStamp = timeStamp;
		}

		public uint GetTimeStamp()
		{
			return timeStamp;
		}

		public System.DateTime GetDateTime()
		{
			return Epoch.AddSeconds(timeStamp);
		}

		public override string ToString()
		{
			return GetDateTime().ToString();
		}
	}
}
