/*
 * Lets a PK script-buffer location be attached as an attribute, and auto-detects which device-file
 * parts are connected. DetectionPK.SearchAllParts opens the tool, powers the target at 3.3 V
 * unless it is self-powered, and walks the families in FamilySearchTable order. For each family it
 * calls SearchPartsInFamily, which enters programming mode, reads the device ID and matches it
 * against SupportedParts. The tool is disconnected whether or not the search throws.
 */
using System;
using System.Linq;



using infinity.helpers;
using infinity.helpers.Logging;



namespace PKCore
{
	using static DevFile;

	public class ScriptLocationAttribute : Attribute
	{
		public readonly PK.ScriptBufferReservedLocation location;

		public ScriptLocationAttribute (PK.ScriptBufferReservedLocation location)
		{
			this.location = location;
		}
	}


	public class
	DetectionPK : PK
	{
		public 
		DetectionPK (Logger log) : base (log) { }

		public DevicePartParams[] 
		SearchAllParts (PKToolDescriptor tooldescriptor)
		{
			OpenTool (tooldescriptor);
			try
			{
				#pragma warning disable 0612, 0618
				// Reinitialise is marked obsolete, so the obsolete warnings are silenced just
				// around this call.
				Reinitialise ();
				#pragma warning restore 0612, 0618

				config.allowpower = true;

				if (TargetPowerState != TargetPower.selfpowered)
				{
					SetVDDVoltage (3.3m, .85m);
				}

				// Walks family indices through FamilySearchTable, so families are probed in table
				// order. It keeps only families with PartDetect set and concatenates their
				// matches, so the result may hold zero or several parts.
				return Enumerable.Range (0, Families.Length) // For each family
					.Where (n => Families[FamilySearchTable[n]].PartDetect) // If it wants to be checked,
					.SelectMany (n => SearchPartsInFamily (FamilySearchTable[n])) // Get the parts in that family and add to our flat array.
					.ToArray ();
			}
			finally
			{
				DisconnectTool ();
			}
		}


		DevicePartParams[]
		SearchPartsInFamily (int familyIndex)
		{
			currentfamily = Families[familyIndex];
			WithMCLRAndPower (() =>
			{
				// Chooses one entry script. It uses the LVP script of PartsList[0] if LVP is
				// enabled and that script exists, then the VPP-first script if configured and
				// present, and otherwise the family's standard entry script.
				if (lvpEnabled && (PartsList[0].LVPScript > 0))
				{
					ExecuteScript (PartsList[0].LVPScript, true);
				}
				else if (config.applyVppFirst && (Families[familyIndex].ProgEntryVPPScript > 0))
				{
					ExecuteScript (Families[familyIndex].ProgEntryVPPScript, true);
				}
				else
				{
					ExecuteScript (Families[familyIndex].ProgEntryScript, true);
				}
				try
				{
					ExecuteScript (Families[familyIndex].ReadDevIDScript, true);
					UploadData ();
				}
				finally
				{
					// The exit script runs even if reading the ID fails, so the part always leaves
					// programming mode.
					ExecuteScript (Families[familyIndex].ProgExitScript, true);
				}
			});
			// Assembles the ID little-endian from response bytes 2 to 5. For example, bytes 0x43,
			// 0x27, 0, 0 give 0x00002743.
			uint deviceID = usb.USB_read_array[5] * 0x1000000u + usb.USB_read_array[4] * 0x10000u + usb.USB_read_array[3] * 0x100u + usb.USB_read_array[2];

			if (currentfamily.Value.IsMSB)
			{
				deviceID = deviceID.Reverse16Bits ();
			}

			int blankValue;
			// Shifts the ID right once per ProgMemShift step. With a shift of 1, 0x4E86 becomes
			// 0x2743.
			for (int i = 0; i < Families[familyIndex].ProgMemShift; i++)
			{
				deviceID >>= 1;
			}

			if (usb.USB_read_array[1] == 4)
			{
				blankValue = usb.USB_read_array[5] * DOWNLOAD_BUFFER_SIZE + usb.USB_read_array[4];
				if (Families[familyIndex].BlankValue == 0xFFFFFFFFu)
				{
					blankValue >>= 4;
				}
			}
			else
			{
				blankValue = (int)(deviceID & ~Families[familyIndex].DeviceIDMask);
			}

			blankValue &= 0xFFFF;
			blankValue &= (int)Families[familyIndex].BlankValue;
			// Masks off revision and other non-ID bits. For example, 0x2743 with mask 0x3FE0
			// becomes 0x2740.
			deviceID &= Families[familyIndex].DeviceIDMask;

			if (deviceID == 0)
			{
				// A zero ID means nothing answered for this family, so it contributes no parts.
				return new DevicePartParams[0];
			}

			currentfamily = null;
			return SupportedParts.Where (p => p.family == familyIndex && p.DeviceID == deviceID).ToArray ();
		}

		public override decimal CorrectVddVoltage { get { return 3.3m; } }
	}

}
