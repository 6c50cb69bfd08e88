using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Xml;
using Configurator;
using OsmModbusController.Exceptions;
using Xunit;

/// <summary>
/// Records each report as it is made.
/// </summary>
public class Steps : IProgress<int>
{
    /// <summary>
    /// Holds each reported value in the order it was reported.
    /// </summary>
    public readonly List<int> Reports = new List<int>();

    public void Report(int value) => Reports.Add(value);
}

/// <summary>
/// Runs through stubs/serial-line.sh, which sets SERIAL_PORT and DEVICE_LOG; the device answers
/// at slave address 1 and has 200 registers.
/// </summary>
public class DeviceTests : IDisposable
{
    /// <summary>
    /// Null when the script has not set the variable, which the first test checks.
    /// </summary>
    private static readonly string port = Environment.GetEnvironmentVariable("SERIAL_PORT");
    /// <summary>
    /// The field initializer installs a new box for each test before the feeder is built.
    /// </summary>
    private readonly RecordingBox box = RecordingBox.Install();
    private readonly DataFeeder feeder = new DataFeeder();

    /// <summary>
    /// Address 1 is the device's own; any other gets no answer. The 300 ms timeout keeps the
    /// silent-slave cases short.
    /// </summary>
    private bool Init(int address = 1) => feeder.Init(port, 9600, Parity.None, 8, StopBits.One, address, 300);

    /// <summary>
    /// Returns every item in document order, so array indexes match the order in the XML.
    /// </summary>
    private static XmlElement[] Items(string xml)
    {
        var project = new XmlDocument();
        project.LoadXml(xml);
        return project.SelectNodes("//item").Cast<XmlElement>().ToArray();
    }

    /// <summary>
    /// Runs even after a test has already called Uninit. Any box that shows lands in this
    /// instance's own recorder.
    /// </summary>
    public void Dispose() => feeder.Uninit();

    [Fact]
    public void InitOpensTheLineAndUninitClosesIt()
    {
        // Uninit without a prior Init is expected to report exactly once through the box.
        new DataFeeder().Uninit();
        Assert.Single(box.Texts);

        Assert.NotNull(port);
        Assert.True(Init());
        feeder.WriteUInt16(50, 1);
        feeder.Uninit();
        // A closed SerialPort throws InvalidOperationException, and the test expects it to reach
        // the caller.
        Assert.Throws<InvalidOperationException>(() => feeder.ReadUInt16(50));
    }

    [Fact]
    public void EnableEepromWriteSetsCoil64OrShowsWhy()
    {
        // The log holds one line per request the device served. Counting lines beforehand isolates
        // those added by this call.
        string log = Environment.GetEnvironmentVariable("DEVICE_LOG");
        int before = File.ReadAllLines(log).Length;
        Assert.True(feeder.EnableEepromWrite(port, 9600, Parity.None, 8, StopBits.One, 1, 300));
        // Exactly one request is expected: function 05 on coil 64 with 65280 (0xFF00), which
        // switches the coil on.
        Assert.Equal("function 05 at 64, value or count 65280", File.ReadAllLines(log).Skip(before).Single());
        Assert.Empty(box.Texts);

        // Slave 2 never answers, and 300 lies outside the byte range of slave addresses. Each
        // failure adds one box, giving 2.
        Assert.False(feeder.EnableEepromWrite(port, 9600, Parity.None, 8, StopBits.One, 2, 300));
        Assert.False(feeder.EnableEepromWrite(port, 9600, Parity.None, 8, StopBits.One, 300, 300));
        Assert.Equal(2, box.Texts.Count);
    }

    [Fact]
    public void TypedRegistersGiveBackWhatWasWritten()
    {
        Assert.True(Init());
        // The UInt16 cast selects the overload that lets register errors propagate, as the next
        // test shows.
        feeder.WriteByte((UInt16)30, 200);
        feeder.WriteUInt16(31, 65000);
        feeder.WriteInt16(32, -1234);
        // Each 32-bit value fills two registers, here 33–34 and 35–36.
        feeder.WriteUInt32(33, 0xDEADBEEF);
        feeder.WriteInt32(35, -70000);
        Assert.Equal(200, feeder.ReadByte(30));
        Assert.Equal(65000, feeder.ReadUInt16(31));
        Assert.Equal(-1234, feeder.ReadInt16(32));
        Assert.Equal(0xDEADBEEF, feeder.ReadUInt32(33));
        // Reading register 33 alone gives the high word 0xDEAD, confirming high-word-first order.
        Assert.Equal(0xDEAD, feeder.ReadUInt16(33));
        Assert.Equal(-70000, feeder.ReadInt32(35));
    }

    [Fact]
    public void RegisterErrorsReachTheCallerButTheIntWriteByteShowsThem()
    {
        Assert.True(Init());
        // Register 500 lies past the device's 200 registers. The device answers exception 02,
        // which the driver turns into this exception.
        Assert.Throws<RegisterReadingException>(() => feeder.ReadUInt16(500));
        Assert.Throws<RegisterWritingException>(() => feeder.WriteByte((UInt16)500, 1));
        // The throwing overloads show nothing. The int-address WriteByte shows one box instead of
        // throwing.
        Assert.Empty(box.Texts);
        feeder.WriteByte(500, 1);
        Assert.Single(box.Texts);
    }

    [Fact]
    public void ReadXmlDataFillsTheItemsOfTheChosenSet()
    {
        // Item 4 also names reg 60 and regidx 3, item 6 refers to item 2, and item 7's register
        // 500 is out of range.
        XmlElement[] items = Items(@"<project>
            <item number='1' type='uint8' dec='40' mul='1'/>
            <item number='2' type='UInt16' dec='41' mul='0.1'/>
            <item number='3' type='uint32' dec='42' mul='1'/>
            <item number='4' type='int16' dec='44' mul='1' reg='60' regidx='3'/>
            <item number='5' type='int32' dec='45' mul='1'/>
            <item number='6' ref='2'/>
            <item number='7' type='uint16' dec='500' mul='1'/>
        </project>");
        Assert.True(Init());
        feeder.WriteByte((UInt16)40, 7);
        feeder.WriteUInt16(41, 1500);
        feeder.WriteUInt32(42, 100000);
        feeder.WriteInt16(44, -5);
        feeder.WriteInt32(45, -70000);

        var steps = new Steps();
        // Each value is the raw register times mul. For example, item 2 is 1500 × 0.1 = 150.
        Assert.True(feeder.ReadXmlData(items, steps, true, CancellationToken.None));
        Assert.Equal(new[] { "7", "150", "100000", "-5", "-70000" }, items.Take(5).Select(item => item.GetAttribute("read")));
        // Item 6 has no read of its own, so the value comes through its ref from item 2.
        Assert.Equal("150", DataFeeder.GetItemAttribute(items[5], "read"));
        // Reading item 4 is expected to store its regidx 3 into its reg 60.
        Assert.Equal(3, feeder.ReadUInt16(60));
        // With true, register 109 ends at 1. After the false pass below, it holds 2.
        Assert.Equal(1, feeder.ReadInt32(109));
        // There are six reports for seven items, and the single box comes from item 7's failure.
        // The pass still returns true.
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, steps.Reports);
        Assert.Single(box.Texts);

        // The false pass stores values under read1 instead of read.
        Assert.True(feeder.ReadXmlData(items, false));
        Assert.Equal("-70000", items[4].GetAttribute("read1"));
        Assert.Equal(2, feeder.ReadInt32(109));
        // Item 7 fails again on each pass, adding one box per pass for 3 in total.
        Assert.True(feeder.ReadXmlData(items, CancellationToken.None));
        Assert.Equal(3, box.Texts.Count);

        // Register 250 is out of range, so the pass returns false and the item gets no read value.
        XmlElement[] elsewhere = Items("<project><item number='1' type='uint16' dec='41' mul='1' reg='250' regidx='1'/></project>");
        Assert.False(feeder.ReadXmlData(elsewhere));
        Assert.False(elsewhere[0].HasAttribute("read"));
    }

    [Fact]
    public void WriteXmlDataWritesTheItemsBackScaled()
    {
        // Item 2 checks scaling, item 4 checks reg/regidx, item 6 has a modify attribute, item 7
        // holds text that is not a number, and items 8 and 9 name out-of-range registers.
        XmlElement[] items = Items(@"<project>
            <item number='1' type='uint8' dec='70' mul='1' read='9'/>
            <item number='2' type='uint16' dec='71' mul='0.1' read='150.5'/>
            <item number='3' type='uint32' dec='72' mul='1' read='4000000000'/>
            <item number='4' type='int16' dec='74' mul='1' read='-300' reg='61' regidx='2'/>
            <item number='5' type='int32' dec='75' mul='1' read='-70000'/>
            <item number='6' type='uint16' dec='77' mul='1' read='5' modify='НЕТ'/>
            <item number='7' type='uint16' dec='78' mul='1' read='abc'/>
            <item number='8' type='uint16' dec='500' mul='1' read='1'/>
            <item number='9' type='uint16' dec='79' mul='1' read='4' reg='250' regidx='1'/>
        </project>");
        Assert.True(Init());
        feeder.WriteUInt16(77, 11);
        feeder.WriteUInt16(78, 12);

        var steps = new Steps();
        Assert.True(feeder.WriteXmlData(items, steps, true, CancellationToken.None));
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, steps.Reports);
        // There are six reports for nine items, and the failing items leave two boxes.
        Assert.Equal(2, box.Texts.Count);
        // The written value is read divided by mul: 150.5 / 0.1 = 1505.
        Assert.Equal(1505, feeder.ReadUInt16(71));
        Assert.Equal(2, feeder.ReadUInt16(61));
        Assert.Equal(11, feeder.ReadUInt16(77));
        Assert.Equal(12, feeder.ReadUInt16(78));
        // Register 79 stays 0, so item 9 is expected to write no value once its reg 250 fails.
        Assert.Equal(0, feeder.ReadUInt16(79));

        // Reading items 1–5 back must reproduce the same strings. For example, 1505 × 0.1 gives
        // "150.5" again.
        XmlElement[] written = items.Take(5).ToArray();
        string[] values = written.Select(item => item.GetAttribute("read")).ToArray();
        Assert.True(feeder.ReadXmlData(written));
        Assert.Equal(values, written.Select(item => item.GetAttribute("read")));

        // The false argument selects set 2 in register 109, and the default selects set 1.
        Assert.True(feeder.WriteXmlData(written, CancellationToken.None, false));
        Assert.Equal(2, feeder.ReadInt32(109));
        Assert.True(feeder.WriteXmlData(written));
        Assert.Equal(1, feeder.ReadInt32(109));
    }

    [Fact]
    public void XmlPassesEndOnCancelOrSilence()
    {
        XmlElement[] items = Items("<project><item number='1' type='uint16' dec='40' mul='1' read='1'/></project>");
        // The token is created already cancelled, so each pass stops at once.
        var cancelled = new CancellationToken(true);
        Assert.True(Init());
        // A cancelled pass is expected to throw and leave the line closed, which is why Init is
        // called again before the write pass.
        Assert.Throws<OperationCanceledException>(() => feeder.ReadXmlData(items, cancelled));
        Assert.Throws<InvalidOperationException>(() => feeder.ReadUInt16(40));
        Assert.True(Init());
        Assert.Throws<OperationCanceledException>(() => feeder.WriteXmlData(items, cancelled));
        Assert.Throws<InvalidOperationException>(() => feeder.ReadUInt16(40));

        // Slave 2 is silent, so both passes return false, each showing the driver's not-responding
        // text once.
        Assert.True(Init(2));
        Assert.False(feeder.ReadXmlData(items));
        Assert.False(feeder.WriteXmlData(items));
        Assert.Equal(new[] { "Device 2 is not responding", "Device 2 is not responding" }, box.Texts);
    }

    [Fact]
    public void SetChangeingSetupWritesRegister109AndGetActiveSetupReads99()
    {
        Assert.True(Init());
        // The int overload and the SetupN overload both store the set number as a 32-bit value at
        // register 109.
        feeder.SetChangeingSetup(2);
        Assert.Equal(2, feeder.ReadInt32(109));
        feeder.SetChangeingSetup(SetupN.Setup1);
        Assert.Equal(1, feeder.ReadInt32(109));
        // GetActiveSetup is expected to read register 99, written here directly.
        feeder.WriteUInt16(99, 2);
        Assert.Equal(2, feeder.GetActiveSetup());
    }
}
