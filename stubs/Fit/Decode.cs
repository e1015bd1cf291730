// Stand-in for Garmin's FIT SDK (namespace Dynastream.Fit), which no registry here serves:
// reads FIT files with only the members that AnalyzeFIT calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Dynastream.Fit
{
	public delegate void MesgEventHandler(object sender, MesgEventArgs e);
	public delegate void MesgDefinitionEventHandler(object sender, MesgDefinitionEventArgs e);

	public class MesgEventArgs : EventArgs
	{
		public Mesg mesg;

		public MesgEventArgs(Mesg mesg)
		{
			this.mesg = mesg;
		}
	}

	/// <summary>
	/// The FIT SDK's MesgDefinitionEventArgs carries the decoded message definition. This stub's
	/// version is empty, so a listener learns only that a definition was read.
	/// </summary>
	public class MesgDefinitionEventArgs : EventArgs
	{
	}

	public class FitException : Exception
	{
		public FitException(string message) : base(message)
		{
		}
	}

	public class Decode
	{
		/// <summary>
		/// Bytes per value of each base type, by its number (the low five bits of the type id).
		/// </summary>
		private static readonly int[] BaseTypeSizes = { 1, 1, 1, 2, 2, 4, 4, 1, 4, 8, 1, 2, 4, 1, 8, 8, 8 };

		private class Definition
		{
			public ushort Num;
			public bool BigEndian;
			public List<byte[]> Fields = new List<byte[]>();
			public List<byte[]> DeveloperFields = new List<byte[]>();
		}

		private Dictionary<int, Definition> definitions = new Dictionary<int, Definition>();
		/// <summary>
		/// FieldDescription messages by developer data index and field number.
		/// </summary>
		private Dictionary<int, Mesg> descriptions = new Dictionary<int, Mesg>();
		private uint lastTimestamp;

		public event MesgEventHandler MesgEvent;
		public event MesgDefinitionEventHandler MesgDefinitionEvent;

		public bool IsFIT(Stream fitSource)
		{
			byte[] header = ReadAll(fitSource);
			return header.Length >= 12 && (header[0] == 12 || header[0] == 14)
				&& Encoding.ASCII.GetString(header, 8, 4) == ".FIT";
		}

		public bool CheckIntegrity(Stream fitSource)
		{
			byte[] bytes = ReadAll(fitSource);
			if (bytes.Length < 12) return false;
			long end = bytes[0] + (long)BitConverter.ToUInt32(bytes, 4);
			if (end + 2 > bytes.Length) return false;
			ushort crc = 0;
			for (int i = 0; i < end; i++)
			{
				crc ^= bytes[i];
				for (int bit = 0; bit < 8; bit++)
					crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
			}
			return crc == BitConverter.ToUInt16(bytes, (int)end);
		}

		public void Read(Stream fitSource)
		{
			byte[] bytes = ReadAll(fitSource);
			int position = bytes[0];
			long end = position + (long)BitConverter.ToUInt32(bytes, 4);
			while (position < end)
			{
				byte header = bytes[position++];
				if ((header & 0xC0) == 0x40)
				{
					position = ReadDefinition(bytes, position, header);
					MesgDefinitionEvent?.Invoke(this, new MesgDefinitionEventArgs());
					continue;
				}
				// A compressed-timestamp header carries the local type in bits 5-6 and a 5-bit
				// time offset that rolls the last timestamp forward.
				bool compressed = (header & 0x80) != 0;
				int local = compressed ? (header >> 5) & 3 : header & 0x0F;
				Definition definition;
				if (!definitions.TryGetValue(local, out definition))
					throw new FitException("No definition for local message " + local);

				Mesg mesg = Profile.CreateMesg(definition.Num);
				foreach (byte[] fieldDef in definition.Fields)
				{
					List<object> values = ReadValues(bytes, position, fieldDef[1], fieldDef[2], definition.BigEndian);
					position += fieldDef[1];
					if (values == null) continue;
					Field field = Profile.GetField(definition.Num, fieldDef[0]) ?? new Field("unknown", fieldDef[0]);
					field.values = values;
					mesg.Fields.Add(field);
					if (fieldDef[0] == 253) lastTimestamp = Convert.ToUInt32(values[0]);
				}
				if (compressed)
				{
					lastTimestamp += (uint)(((header & 0x1F) - lastTimestamp) & 0x1F);
					Field field = Profile.GetField(definition.Num, 253) ?? new Field("Timestamp", 253);
					field.values = new List<object> { (ulong)lastTimestamp };
					mesg.Fields.Add(field);
				}
				foreach (byte[] fieldDef in definition.DeveloperFields)
				{
					Mesg description;
					descriptions.TryGetValue(fieldDef[2] << 8 | fieldDef[0], out description);
					DeveloperField field = new DeveloperField(description, fieldDef[0]);
					field.values = ReadValues(bytes, position, fieldDef[1], field.baseType, definition.BigEndian);
					position += fieldDef[1];
					if (field.values != null) mesg.DeveloperFields.Add(field);
				}
				if (mesg.Num == 206)
					descriptions[Convert.ToInt32(mesg.GetFieldValue(0)) << 8 | Convert.ToInt32(mesg.GetFieldValue(1))] = mesg;
				MesgEvent?.Invoke(this, new MesgEventArgs(mesg));
			}
		}

		private int ReadDefinition(byte[] bytes, int position, byte header)
		{
			Definition definition = new Definition();
			definition.BigEndian = bytes[position + 1] == 1;
			definition.Num = definition.BigEndian
				? (ushort)(bytes[position + 2] << 8 | bytes[position + 3])
				: BitConverter.ToUInt16(bytes, position + 2);
			int count = bytes[position + 4];
			position += 5;
			for (int i = 0; i < count; i++, position += 3)
				definition.Fields.Add(new byte[] { bytes[position], bytes[position + 1], bytes[position + 2] });
			// Bit 5 of the header says developer field definitions follow.
			count = (header & 0x20) != 0 ? bytes[position++] : 0;
			for (int i = 0; i < count; i++, position += 3)
				definition.DeveloperFields.Add(new byte[] { bytes[position], bytes[position + 1], bytes[position + 2] });
			definitions[header & 0x0F] = definition;
			return position;
		}

		/// <summary>
		/// The values of one field, or null when every value equals its base type's invalid value.
		/// Integers come back as long (signed) or ulong, floats as float or double, text as string.
		/// </summary>
		private static List<object> ReadValues(byte[] bytes, int position, int size, byte baseType, bool bigEndian)
		{
			int type = baseType & 0x1F;
			if (type == 7)
			{
				string text = Encoding.UTF8.GetString(bytes, position, size).Split('\0')[0];
				return text.Length == 0 ? null : new List<object> { text };
			}
			int width = BaseTypeSizes[type];
			bool signed = type == 1 || type == 3 || type == 5 || type == 14;
			bool zeroInvalid = type >= 10 && type <= 12 || type == 16;
			int bits = 8 * width;
			ulong invalid = zeroInvalid ? 0 : signed ? (1UL << (bits - 1)) - 1 : ulong.MaxValue >> (64 - bits);
			List<object> values = new List<object>();
			bool valid = false;
			for (int i = 0; i + width <= size; i += width)
			{
				ulong raw = 0;
				for (int k = 0; k < width; k++)
					raw |= (ulong)bytes[position + i + (bigEndian ? width - 1 - k : k)] << (8 * k);
				valid |= raw != invalid;
				if (type == 8) values.Add(BitConverter.ToSingle(BitConverter.GetBytes((uint)raw), 0));
				else if (type == 9) values.Add(BitConverter.Int64BitsToDouble((long)raw));
				else if (signed) values.Add((long)(raw << (64 - bits)) >> (64 - bits));
				else values.Add(raw);
			}
			return valid ? values : null;
		}

		private static byte[] ReadAll(Stream fitSource)
		{
			fitSource.Position = 0;
			return new BinaryReader(fitSource).ReadBytes((int)fitSource.Length);
		}
	}

	/// <summary>
	/// Typed events exist here for only five message types, and any other message reaches listeners
	/// through MesgEvent alone. The SDK's broadcaster has an event for each profile message.
	/// </summary>
	public class MesgBroadcaster
	{
		public event MesgEventHandler MesgEvent;
		public event MesgEventHandler FileIdMesgEvent;
		public event MesgEventHandler UserProfileMesgEvent;
		public event MesgEventHandler DeviceInfoMesgEvent;
		public event MesgEventHandler MonitoringMesgEvent;
		public event MesgEventHandler RecordMesgEvent;

		public void OnMesg(object sender, MesgEventArgs e)
		{
			MesgEvent?.Invoke(sender, e);
			MesgEventHandler typed = e.mesg is FileIdMesg ? FileIdMesgEvent
				: e.mesg is UserProfileMesg ? UserProfileMesgEvent
				: e.mesg is DeviceInfoMesg ? DeviceInfoMesgEvent
				: e.mesg is MonitoringMesg ? MonitoringMesgEvent
				: e.mesg is RecordMesg ? RecordMesgEvent : null;
			typed?.Invoke(sender, e);
		}

		/// <summary>
		/// Nothing here listens to definitions; the handler is there to be joined to Decode.
		/// </summary>
		public void OnMesgDefinition(object sender, MesgDefinitionEventArgs e)
		{
		}
	}
}
