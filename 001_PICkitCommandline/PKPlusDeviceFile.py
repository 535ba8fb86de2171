#!/usr/bin/env python3
"""Writes PKPlusDeviceFile.dat beside this script: a small stand-in device file.

It is not real chip data. It holds a few families and parts, in the binary
layout DevFile.ReadDeviceFile reads (005_PKCore/src/DevFile.cs), so that the
part jobs can run and the simulated programmer in stubs/ can tell the scripts
apart. The scripts do not drive a real chip: each role has its own short,
distinct script (busy LED on, a delay whose length is the script's number,
busy LED off). A real device file is given to the program with -b.

Run: python3 001_PICkitCommandline/PKPlusDeviceFile.py
"""
import os
import struct

scripts = []          # (name, words); a script field holds the 1-based position


def script(name):
    scripts.append(("SIM_" + name, [0xF5, 0xE8, len(scripts) + 1, 0xF4]))
    return len(scripts)


def s(v):             # .NET BinaryWriter string: 7-bit encoded length, then UTF-8
    b = v.encode("utf-8")
    n, out = len(b), b""
    while True:
        if n < 0x80:
            out += bytes([n])
            break
        out += bytes([(n & 0x7F) | 0x80])
        n >>= 7
    return out + b


# One script per part role, shared by every part that has the role.
R = {r: script(r) for r in (
    "ProgMemRd", "ProgMemAddrSet", "ProgMemWrPrep", "ProgMemWr", "EERdPrep", "EERd",
    "EEWrPrep", "EEWr", "ConfigRd", "ConfigWr", "UserIDRd", "UserIDWr", "OSCCALRd",
    "OSCCALWr", "ChipErase", "ProgMemErase", "EEMemErase", "ProgMemAddress")}

# Families, in index order. Each has its own entry, exit and device ID scripts.
FAMILY_DEFAULTS = dict(FamilyType=0, ProgEntryVPPScript=0, TestMemoryStart=0, TestMemoryLength=0)
families = [
    dict(FamilyID=1, SearchPriority=3, FamilyName="Baseline", BlankValue=0xFFF, DeviceIDMask=0,
         PartDetect=False, BytesPerLocation=2, AddressIncrement=1, ProgMemShift=1, EEMemBytesPerWord=0,
         EEMemAddressIncrement=0, UserIDHexBytes=2, UserIDBytes=2, ProgMemHexBytes=2, EEMemHexBytes=0, Vpp=13.0),
    dict(FamilyID=2, SearchPriority=0, FamilyName="Midrange", BlankValue=0x3FFF, DeviceIDMask=0x3FE0,
         PartDetect=True, BytesPerLocation=2, AddressIncrement=1, ProgMemShift=1, EEMemBytesPerWord=2,
         EEMemAddressIncrement=1, UserIDHexBytes=2, UserIDBytes=2, ProgMemHexBytes=2, EEMemHexBytes=2, Vpp=13.0),
    dict(FamilyID=15, SearchPriority=1, FamilyName="Midrange/Enhanced", BlankValue=0x3FFF, DeviceIDMask=0x3FE0,
         PartDetect=True, BytesPerLocation=2, AddressIncrement=1, ProgMemShift=1, EEMemBytesPerWord=2,
         EEMemAddressIncrement=1, UserIDHexBytes=2, UserIDBytes=2, ProgMemHexBytes=2, EEMemHexBytes=2, Vpp=9.0),
    dict(FamilyID=17, SearchPriority=2, FamilyName="PIC18F J", BlankValue=0xFFFF, DeviceIDMask=0xFFE0,
         PartDetect=True, BytesPerLocation=2, AddressIncrement=2, ProgMemShift=0, EEMemBytesPerWord=1,
         EEMemAddressIncrement=1, UserIDHexBytes=1, UserIDBytes=1, ProgMemHexBytes=2, EEMemHexBytes=1, Vpp=0.0),
]
for f in families:
    short = f["FamilyName"].replace("/", "_").replace(" ", "_")
    f["ProgEntryScript"] = script("ProgEntry_" + short)
    f["ProgExitScript"] = script("ProgExit_" + short)
    f["ReadDevIDScript"] = script("ReadDevID_" + short) if f["DeviceIDMask"] else 0
assert sorted(f["SearchPriority"] for f in families) == list(range(len(families)))

# Parts. Unlisted fields are 0. Addresses are hex-file byte addresses (ConfigAddr/ProgMemHexBytes
# is the config word index; below ProgramMem means the config words live in program memory).
MID = dict(ProgMemRdScript=R["ProgMemRd"], ProgMemRdWords=32, ProgMemWrScript=R["ProgMemWr"], ProgMemWrWords=8,
           ConfigRdScript=R["ConfigRd"], ConfigWrScript=R["ConfigWr"], UserIDRdScript=R["UserIDRd"],
           UserIDWrScript=R["UserIDWr"], ChipEraseScript=R["ChipErase"], ConfigWords=1, ConfigAddr=0x400E,
           UserIDWords=4, UserIDAddr=0x4000, VddMin=2.0, VddMax=5.0, VddErase=4.5)
EE = dict(EEAddr=0x4200, EERdScript=R["EERd"], EERdLocations=32, EEWrScript=R["EEWr"], EEWrLocations=1,
          ProgMemEraseScript=R["ProgMemErase"], EEMemEraseScript=R["EEMemErase"])
OSC = dict(OSCCALSave=True, OSCCALRdScript=R["OSCCALRd"], OSCCALWrScript=R["OSCCALWr"])
parts = [
    dict(MID, **EE, PartName="PIC16F84A", family=1, DeviceID=0x0560, ProgramMem=0x400, EEMem=64,
         ConfigMasks=[0x3FFF], ConfigBlank=[0x3FFF], CPMask=0x3FF0, CPConfig=1),
    dict(MID, PartName="PIC16F716", family=1, DeviceID=0x1140, ProgramMem=0x800,
         ConfigMasks=[0x3FFF], ConfigBlank=[0x3FFF], CPMask=0x1F30, CPConfig=1),
    dict(MID, **EE, **OSC, PartName="PIC12F675", family=1, DeviceID=0x0FC0, ProgramMem=0x400, EEMem=128,
         EERdPrepScript=R["EERdPrep"], EEWrPrepScript=R["EEWrPrep"], BandGapMask=0x3000,
         ConfigMasks=[0x31FF, 0, 0, 0, 0, 0, 0, 0x3400], ConfigBlank=[0x3FFF], CPMask=0x0080, DPMask=0x0100,
         CPConfig=1),
    dict(MID, **OSC, PartName="PIC12F508", family=0, DeviceID=0, ProgramMem=0x200, ConfigAddr=0x1FFE,
         UserIDAddr=0x400, ConfigMasks=[0x001F, 0, 0, 0, 0, 0, 0, 0x0C00], ConfigBlank=[0x0FFF],
         CPMask=0x0008, CPConfig=1),
    dict(MID, PartName="PIC16F1509", family=2, DeviceID=0x2D20, ProgramMem=0x2000, ConfigWords=2,
         ConfigAddr=0x1000E, UserIDAddr=0x10000, ProgMemWrWords=32, ProgMemWrPrepScript=R["ProgMemWrPrep"],
         ProgMemAddressScript=R["ProgMemAddress"], HEFSAFPageSizeWords=32, HEFSAFFlashWords=128,
         ConfigMasks=[0x3EFF, 0x3F13], ConfigBlank=[0x3FFF, 0x3FFF], CPMask=0x0080, CPConfig=1, VddErase=2.7),
    dict(PartName="PIC18F25J10", family=3, DeviceID=0x1C20, ProgramMem=0x4000, ConfigWords=4, ConfigAddr=0x7FF8,
         ProgMemAddrSetScript=R["ProgMemAddrSet"], ProgMemAddrBytes=3, ProgMemRdScript=R["ProgMemRd"],
         ProgMemRdWords=32, ProgMemWrPrepScript=R["ProgMemWrPrep"], ProgMemWrScript=R["ProgMemWr"],
         ProgMemWrWords=32, ChipEraseScript=R["ChipErase"], ConfigMasks=[0xFFFF] * 4, ConfigBlank=[0xFFFF] * 4,
         VddMin=2.0, VddMax=3.6, VddErase=3.0),
]
assert len({p["PartName"].upper() for p in parts}) == len(parts)

# (format, field) in file order; "8H" reads 8 words, "13H" the debug block (all 0 here).
PART_LAYOUT = [
    ("H", "family"), ("I", "DeviceID"), ("I", "ProgramMem"), ("H", "EEMem"), ("I", "EEAddr"),
    ("B", "ConfigWords"), ("I", "ConfigAddr"), ("B", "UserIDWords"), ("I", "UserIDAddr"), ("I", "BandGapMask"),
    ("8H", "ConfigMasks"), ("8H", "ConfigBlank"), ("H", "CPMask"), ("B", "CPConfig"), ("?", "OSCCALSave"),
    ("I", "IgnoreAddress"), ("f", "VddMin"), ("f", "VddMax"), ("f", "VddErase"), ("B", "CalibrationWords"),
    ("H", "ChipEraseScript"), ("H", "ProgMemAddrSetScript"), ("B", "ProgMemAddrBytes"), ("H", "ProgMemRdScript"),
    ("H", "ProgMemRdWords"), ("H", "EERdPrepScript"), ("H", "EERdScript"), ("H", "EERdLocations"),
    ("H", "UserIDRdPrepScript"), ("H", "UserIDRdScript"), ("H", "ConfigRdPrepScript"), ("H", "ConfigRdScript"),
    ("H", "ProgMemWrPrepScript"), ("H", "ProgMemWrScript"), ("H", "ProgMemWrWords"), ("B", "ProgMemPanelBufs"),
    ("I", "ProgMemPanelOffset"), ("H", "EEWrPrepScript"), ("H", "EEWrScript"), ("H", "EEWrLocations"),
    ("H", "UserIDWrPrepScript"), ("H", "UserIDWrScript"), ("H", "ConfigWrPrepScript"), ("H", "ConfigWrScript"),
    ("H", "OSCCALRdScript"), ("H", "OSCCALWrScript"), ("H", "DPMask"), ("?", "WriteCfgOnErase"),
    ("?", "BlankCheckSkipUsrIDs"), ("H", "IgnoreBytes"), ("H", "ChipErasePrepScript"), ("I", "BootFlash"),
    ("H", "Config9Mask"), ("H", "Config9Blank"), ("H", "ProgMemEraseScript"), ("H", "EEMemEraseScript"),
    ("H", "ConfigMemEraseScript"), ("H", "ProgMemAddressScript"), ("H", "reserved2EraseScript"),
    ("H", "TestMemoryRdScript"), ("H", "TestMemoryRdWords"), ("H", "EERowEraseScript"), ("H", "EERowEraseWords"),
    ("?", "ExportToMPLAB"), ("13H", "Debug"), ("H", "HEFSAFPageSizeWords"), ("H", "HEFSAFFlashWords"),
    ("H", "LVPScript"),
]


def part_record(p):
    out = s(p["PartName"])
    for fmt, name in PART_LAYOUT:
        v = p.get(name, 0)
        if fmt[0].isdigit():
            n = int(fmt[:-1])
            v = (list(v) if v else []) + [0] * n
            out += struct.pack("<" + fmt, *v[:n])
        else:
            out += struct.pack("<" + fmt, v)
    return out


def family_record(f):
    f = dict(FAMILY_DEFAULTS, **f)
    return (struct.pack("<HHH", f["FamilyID"], f["FamilyType"], f["SearchPriority"]) + s(f["FamilyName"])
            + struct.pack("<HHHIIBB?HHBBBBBBBIHf", f["ProgEntryScript"], f["ProgExitScript"], f["ReadDevIDScript"],
                          f["DeviceIDMask"], f["BlankValue"], f["BytesPerLocation"], f["AddressIncrement"],
                          f["PartDetect"], f["ProgEntryVPPScript"], 0, f["EEMemBytesPerWord"],
                          f["EEMemAddressIncrement"], f["UserIDHexBytes"], f["UserIDBytes"], f["ProgMemHexBytes"],
                          f["EEMemHexBytes"], f["ProgMemShift"], f["TestMemoryStart"], f["TestMemoryLength"],
                          f["Vpp"]))


def script_record(number, name, words):
    assert len(words) <= 61
    return (struct.pack("<H", number) + s(name) + struct.pack("<HIH", 1, 0, len(words))
            + struct.pack("<%dH" % len(words), *words) + s("stand-in script"))


data = (struct.pack("<iii", 1, 0, 0) + s("Stand-in device file for the simulator in stubs/; not real chip data")
        + struct.pack("<iiiBBHI", len(families), len(parts), len(scripts), 0, 0, 0, 0)
        + b"".join(family_record(f) for f in families)
        + b"".join(part_record(p) for p in parts)
        + b"".join(script_record(i + 1, n, w) for i, (n, w) in enumerate(scripts)))

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "PKPlusDeviceFile.dat"), "wb") as fh:
    fh.write(data)
