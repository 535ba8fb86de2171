/*
 * Detects and reports the target chip, loads the device data file, and defines the chip-reference
 * and USB-handle types used around the PK programmer. FindTargetPart runs in a fixed order: it
 * resets the voltage reading, waits for power to drop if needed, searches for the part, then
 * briefly powers the target to report its measured supply. ReadDeviceFile must run before anything
 * that reads DevFile tables, because PICChipRef pulls its family and part data from
 * DevFile.Families and DevFile.SupportedParts. PICChipRef wraps one device-file part entry behind
 * the IChipRef interface so it can be compared, serialised to XML and deep-cloned.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Runtime.InteropServices;
using MsgPack;

using infinity.helpers.Logging;
using infinity.helpers;

namespace PKCore
{
	using static DevFile;

	public static class Common
	{

		/// <summary>
		/// Throws ExitException with PartNotFound unless the search reports Found or Shrug, and
		/// with Shrug the part is used without confirmation.
		/// </summary>
		public static void 
		FindTargetPart (PK pk, string partname, Logger Log)
		{
			// Sets a baseline vdd reading before detection; the real target voltage is read back
			// later inside WithPowerIfShould.
			pk.config.vdd = 2.5m;
			if (pk.config.allowpower && !pk.IsProvidingPower)
			{
				// Waits up to 10 seconds for the target supply to drop. If it stays up, the run
				// only warns and continues, treating the target as externally powered.
				if (!pk.WaitPowerGone (TimeSpan.FromSeconds (10), null))
				{
					Log.WarnLn ("Power failed to drop. Assuming external power.", ELogFlags.None);
				}
			}
			var (res, _) = pk.FindTargetPart (partname);
			switch (res)
			{
				case PartFoundStatus.Found:
					Log.ImportantLn (String.Format ("Found {0} (family {1})", pk.CurrentPartName, pk.CurrentFamily.FamilyID), ELogFlags.None);
					break;

				case PartFoundStatus.Shrug:
					Log.ImportantLn ("Cannot auto-detect a " + partname + ". Will take it on faith.");
					break;
			}
			// Any other status ends the run with PartNotFound.
			if (res == PartFoundStatus.Found || res == PartFoundStatus.Shrug)
			{
				Log.Info ("Setting ");
				if (pk.MayProvidePower)
				{
					Log.Info (String.Format ("VDD={0:0.0#}V, ", pk.CorrectVddVoltage));
				}
				Log.InfoLn (String.Format ("VPP={0:0.0#}V", pk.CorrectVppVoltage));
				Log.InfoLn (pk.TargetPowerState == PK.TargetPower.selfpowered ? "Target is already powered" : "Target is not self-powered");

				pk.WithPowerIfShould (() =>
				{
					pk.ReadPICkitVoltages ();
					Log.InfoLn ("Target VDD is {0:0.0#}V", pk.config.vdd);
					// Warns when the measured VDD is more than 0.4 V below vddoverride. For
					// example, 3.3 minus 2.8 gives 0.5, which warns, while 3.3 minus 3.0 gives
					// 0.3, which does not.
					if (pk.config.vddoverride - pk.config.vdd > 0.4m)
					{
						Log.WarnLn ("WARNING: Target VDD is {0:0.0#}V below spec.", pk.config.vddoverride - pk.config.vdd);
					}
					Log.InfoLn ("");
				});
			}
			else
			{
				throw new ExitException (EExitCode.PartNotFound, "Did not find a " + partname + ". Check that you have power.");
			}
		}

		/// <summary>
		/// Static and mutable, so a name passed to ReadDeviceFile stays in effect for every later
		/// call that omits the argument.
		/// </summary>
		public static string DeviceFileName = "PKPlusDeviceFile.dat";

		public static void ReadDeviceFile (Logger Log, string deviceFile = null)
		{
			if (deviceFile != null)
			{
				DeviceFileName = deviceFile;
			}

			// Loads the file through MakeExeRelativeFilename. DevFile.Info is logged afterwards,
			// so it is only read once loading has succeeded.
			DevFile.ReadDeviceFile (DeviceFileName.MakeExeRelativeFilename ());
			Log.InfoLn ("Using data file \"{0}\" which is a version {1} file.", ELogFlags.None, DeviceFileName, DevFile.Info.Version.toString ());
		}

		/// <summary>
		/// Holds a read handle and a write handle for one device, plus its serial and index. The
		/// copy constructor copies all four fields.
		/// </summary>
		public class USBDev
		{
			public readonly string serial;
			public IntPtr readHandle, writeHandle;

			public ushort index;

			public USBDev () : this (null, 0, IntPtr.Zero, IntPtr.Zero) { }
			public USBDev (USBDev other) : this (other.serial, other.index, other.readHandle, other.writeHandle) { }

			public USBDev (string serial, ushort index, IntPtr readHandle, IntPtr writeHandle)
			{
				this.index = index;
				this.serial = serial;
				this.readHandle = readHandle;
				this.writeHandle = writeHandle;
			}

			public bool IsValid
			{
				// Valid only when both handles are non-zero; a default-constructed instance is
				// therefore invalid.
				get { return readHandle != IntPtr.Zero && writeHandle != IntPtr.Zero; }
			}
		}

		[Serializable]
		public class
		PICChipRef : IChipRef, IDeepClonable
		{
			public readonly DevFile.DeviceFamilyParams family;

			/// <summary>
			/// Parameterless constructor for XML deserialisation, which fills part and familyName
			/// through ReadXml.
			/// </summary>
			private PICChipRef () { }

			public
			PICChipRef (DevFile.DevicePartParams part)
			{
				this.part = part;
				family = DevFile.Families[part.family];
				familyName = family.FamilyName;
			}

			public DevFile.DevicePartParams part { get; private set; }
			public EArchitecture architecture { get { return EArchitecture.PIC; } }
			public string name { get { return part.PartName; } }
			public uint id { get { return part.DeviceID; } }

			public string familyName { get; private set; }

			public bool HasEEPROM { get { return part.EEMem > 0; } }

			public override bool Equals (object other)
			{
				var cref = other as IChipRef;
				// Matches any IChipRef by architecture, id, name and family name, not by the
				// underlying part object.
				return cref != null && architecture == cref.architecture && id == cref.id && name == cref.name && familyName == cref.familyName;
			}

			public override int GetHashCode ()
			{
				var hashCode = -783223972;
				hashCode = hashCode * -1521134295 + EqualityComparer<DevFile.DevicePartParams>.Default.GetHashCode (part);
				hashCode = hashCode * -1521134295 + architecture.GetHashCode ();
				hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode (name);
				hashCode = hashCode * -1521134295 + id.GetHashCode ();
				hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode (familyName);
				hashCode = hashCode * -1521134295 + HasEEPROM.GetHashCode ();
				return hashCode;
			}

			public static bool operator == (PICChipRef left, IChipRef right)
			{
				// Delegates to Equals, so a PICChipRef compares equal to any IChipRef with the
				// same four identifying values.
				return left.Equals (right);
			}

			public static bool operator != (PICChipRef left, IChipRef right)
			{
				return ! (left == right);
			}

			public static implicit operator PICChipRef (DevicePartParams dpp)
			{
				return new PICChipRef (dpp);
			}


			#region IXmlSerializable implementation

			public void WriteXml (XmlWriter writer)
			{
				writer.WriteAttributeString ("part", part.ToString ());
			}

			public void ReadXml (XmlReader reader)
			{
				// Finds the part whose PartName matches the "part" attribute. SingleOrDefault
				// throws if more than one part has that name.
				part = DevFile.SupportedParts.Where (p => p.PartName == reader.GetAttribute ("part")).SingleOrDefault ();
				familyName = DevFile.Families[part.family].FamilyName;
				// Advances the reader past the current element so the caller continues with the
				// next node.
				reader.Read ();
			}

			XmlSchema IXmlSerializable.GetSchema()
			{
				return null;
			}

			#endregion

			#region IDeepCloneable implementation

			object IDeepClonable.DeepClone()
			{
				// Builds a fresh wrapper around the same part entry, recomputing family and
				// familyName from DevFile.
				return new PICChipRef (part);
			}
			#endregion
		}

		public enum EArchitecture { PIC }

		public interface IChipRef : IXmlSerializable, IEquatable<Object>
		{
			EArchitecture architecture { get; }
			string name { get; }
			uint id { get; }
			string familyName { get; }

			bool HasEEPROM { get; }
		}
	}
}
