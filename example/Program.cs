// Plays the caller's part: opens the line, enables EEPROM writes, writes the project's items,
// selects a set, reads the items back and prints them. The port is the SERIAL_PORT that
// stubs/serial-line.sh sets; the device answers at slave address 1.
using System;
using System.IO.Ports;
using System.Linq;
using System.Xml;
using Configurator;

static class Example
{
    static int Main()
    {
        string port = Environment.GetEnvironmentVariable("SERIAL_PORT");
        var project = new XmlDocument();
        project.Load(AppDomain.CurrentDomain.BaseDirectory + "project.xml");
        XmlElement[] items = project.SelectNodes("//item").Cast<XmlElement>().ToArray();
        var feeder = new DataFeeder();
        if (!feeder.EnableEepromWrite(port, 9600, Parity.None, 8, StopBits.One, 1, 1000)
            || !feeder.Init(port, 9600, Parity.None, 8, StopBits.One, 1, 1000))
            return 1;
        bool written = feeder.WriteXmlData(items);
        foreach (XmlElement item in items)
            item.RemoveAttribute("read");
        feeder.SetChangeingSetup(SetupN.Setup1);
        bool read = feeder.ReadXmlData(items);
        foreach (XmlElement item in items)
            Console.WriteLine($"item {item.GetAttribute("number")}: read={DataFeeder.GetItemAttribute(item, "read")}");
        Console.WriteLine($"written: {written}, read: {read}, active set: {feeder.GetActiveSetup()}");
        feeder.Uninit();
        return written && read ? 0 : 1;
    }
}
