// The usual sequence of ECATDAQ calls, printing each result code (0 is ECDAQ_NoErr).
// Usage: dotnet run --project example -- [adapter number]
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ECATDAQ_Ns;

// ECDAQ_GetDllVer fills version through the ref argument. The value is printed in hex whatever
// result code comes back.
UInt32 version = 0;
Console.WriteLine($"ECDAQ_GetDllVer: {ECATDAQ.ECDAQ_GetDllVer(ref version)}, version 0x{version:X8}");

UInt16 adapters = 0;
// adapters is still 0 before the first call, so the `no == 0` test makes the first pass run, and
// that pass learns the count through the ref argument. If that call reports 3, indexes 0, 1 and 2
// are queried; if it reports 0, only index 0 is.
for (UInt16 no = 0; no == 0 || no < adapters; no++)
{
    // A fresh zeroed buffer per adapter means Text stops at this adapter's own terminator rather
    // than at leftovers from the previous name.
    var adapterName = new byte[256];
    Console.WriteLine($"ECDAQ_GetAdapterInfo {no}: {ECATDAQ.ECDAQ_GetAdapterInfo(ref adapters, no, adapterName)}, {Text(adapterName)}");
}

// The adapter number comes from the first argument, else 0. UInt16.Parse throws on text that is
// not a number from 0 to 65535.
UInt16 adapter = args.Length > 0 ? UInt16.Parse(args[0]) : (UInt16)0, slaves = 0;
var result = ECATDAQ.ECDAQ_Init(adapter, ref slaves);
Console.WriteLine($"ECDAQ_Init on adapter {adapter}: {result}, {slaves} slaves");
// A failed Init ends the program with exit code 1, before any slave, op task or Close call.
if (result != ECATDAQ.ECDAQ_NoErr) return 1;

// Descriptors are kept per slave because the later loops and the image sizing below read them
// again.
var info = new ECATDAQ.ECDAQ_DEVICE_INFO[slaves];
for (UInt32 dev = 0; dev < slaves; dev++)
{
    var name = new byte[256];
    Console.WriteLine($"ECDAQ_GetDeviceName {dev}: {ECATDAQ.ECDAQ_GetDeviceName(dev, name)}, {Text(name)}");
    // wSize is set to the marshalled struct size before every query; the tests expect this to be
    // 40 bytes.
    ECATDAQ.sDevInfo.wSize = (UInt16)Marshal.SizeOf(typeof(ECATDAQ.ECDAQ_DEVICE_INFO));
    result = ECATDAQ.ECDAQ_GetDeviceInfo(dev, ref ECATDAQ.sDevInfo);
    var d = info[dev] = ECATDAQ.sDevInfo;
    Console.WriteLine($"ECDAQ_GetDeviceInfo {dev}: {result}, ext id 0x{d.wExtDeviceID:X4}, vendor 0x{d.dwVendorID:X8}, product 0x{d.dwProductID:X8}, version 0x{d.dwVersionID:X8}");
    Console.WriteLine($"  outputs {d.wOutputSize} bytes at {d.wOutputMapIndex}, inputs {d.wInputSize} bytes at {d.wInputMapIndex}");
    Console.WriteLine($"  DI {d.wDIChNum}, DO {d.wDOChNum}, AI voltage {d.wAIVoltageChNum}, AI current {d.wAICurrentChNum}, AO voltage {d.wAOVoltageChNum}, AO current {d.wAOCurrentChNum}, counters {d.wCTRChNum}, serial {d.wCOMNum}");
}

// Starts the op task before the I/O loop. The tests show DI and AI reads returning what DO and AO
// wrote only while the task runs.
Console.WriteLine($"ECDAQ_StartDeviceOpTask: {ECATDAQ.ECDAQ_StartDeviceOpTask(adapter, 1, 3)}");
for (UInt32 dev = 0; dev < slaves; dev++)
{
    var d = info[dev];
    // Each DO port gets a distinct byte so it can be recognised in the images: port 0 gets 0xA0
    // and port 1 gets 0xA1.
    for (UInt16 port = 0; port < d.wDOChNum; port++)
        Console.WriteLine($"ECDAQ_WriteDO {dev} port {port} 0x{0xA0 + port:X2}: {ECATDAQ.ECDAQ_WriteDO(dev, port, (byte)(0xA0 + port))}");
    for (UInt16 port = 0; port < d.wDIChNum; port++)
    {
        byte value = 0;
        Console.WriteLine($"ECDAQ_ReadDI {dev} port {port}: {ECATDAQ.ECDAQ_ReadDI(dev, port, ref value)}, 0x{value:X2}");
    }
    // Channels are numbered with voltage first, then current. With 2 voltage and 2 current
    // channels, channels 0–1 use ECDAQ_AO_BI_10V and 2–3 use ECDAQ_AO_UNI_20MA, and the written
    // values are 0x1000, 0x2000, 0x3000 and 0x4000.
    for (UInt16 ch = 0; ch < d.wAOVoltageChNum + d.wAOCurrentChNum; ch++)
    {
        var range = ch < d.wAOVoltageChNum ? ECATDAQ.ECDAQ_AO_BI_10V : ECATDAQ.ECDAQ_AO_UNI_20MA;
        Console.WriteLine($"ECDAQ_WriteAOVoltageH {dev} channel {ch} range {range} 0x{0x1000 * (ch + 1):X4}: {ECATDAQ.ECDAQ_WriteAOVoltageH(dev, ch, (UInt16)range, (UInt16)(0x1000 * (ch + 1)))}");
    }
    var ai = new UInt32[d.wAIVoltageChNum + d.wAICurrentChNum];
    // Slaves with no AI channels skip the call rather than pass an empty array.
    if (ai.Length > 0)
        Console.WriteLine($"ECDAQ_ReadAIALLH {dev}: {ECATDAQ.ECDAQ_ReadAIALLH(dev, (UInt16)ai.Length, ai)}, {string.Join(" ", ai.Select(w => $"0x{w:X4}"))}");
    // SdoTests show that subindexes 1–3 of object 0x1018 equal the vendor, product and version IDs
    // reported by GetDeviceInfo.
    for (byte sub = 1; sub <= 3; sub++)
    {
        UInt32 value = 0;
        Console.WriteLine($"ECDAQ_GetSdoData {dev} 0x1018:{sub}: {ECATDAQ.ECDAQ_GetSdoData(dev, 0x1018, sub, ref value)}, 0x{value:X8}");
    }
}

// The image length is the largest end offset (map index plus size) over all slaves.
// DefaultIfEmpty(0) keeps Max from throwing when there are no slaves. For the test rig this is
// max(0+2, 2+8) = 10 bytes.
var outputs = new byte[info.Select(d => d.wOutputMapIndex + d.wOutputSize).DefaultIfEmpty(0).Max()];
var inputs = new byte[info.Select(d => d.wInputMapIndex + d.wInputSize).DefaultIfEmpty(0).Max()];
Console.WriteLine($"ECDAQ_GetRxPDOData: {ECATDAQ.ECDAQ_GetRxPDOData(outputs, (UInt32)outputs.Length)}, {BitConverter.ToString(outputs)}");
Console.WriteLine($"ECDAQ_GetTxPDOData: {ECATDAQ.ECDAQ_GetTxPDOData(inputs, (UInt32)inputs.Length)}, {BitConverter.ToString(inputs)}");
// The op task is stopped before Close, because the tests show Close returns ECDAQ_StateErr while
// the task runs.
Console.WriteLine($"ECDAQ_StopDeviceOpTask: {ECATDAQ.ECDAQ_StopDeviceOpTask(adapter)}");
Console.WriteLine($"ECDAQ_Close: {ECATDAQ.ECDAQ_Close()}");
return 0;

// If the buffer holds no zero byte, IndexOf returns -1 and Math.Max turns that into 0, so the
// result is an empty string.
static string Text(byte[] buffer) => Encoding.ASCII.GetString(buffer, 0, Math.Max(0, Array.IndexOf(buffer, (byte)0)));
