/*
 * Holds one serial port's connection settings, an offline flag and an attached XML element, plus a
 * static lookup over the shared Program.ports list.
 */
using System.IO.Ports;
using System.Xml;
using System.Windows.Forms;
using System.Windows;
namespace Configurator
{
    public class Port:IPort
    {
        public string portname;
        public int baud, databits;
        public Parity parity;
        public StopBits stopbits;

        public bool isOffline = false;
        public XmlElement xml;

        /// <summary>
        /// Matches names case-insensitively and returns the first hit, or null when none matches.
        /// </summary>
        public static Port getPort(string name)
        {
            for (int i = 0; i< Program.ports.Count; i++)
            {
                if (string.Compare(Program.ports[i].portname, name, true) == 0)
                    return Program.ports[i];
            }
            return null;
        }
    }
}
