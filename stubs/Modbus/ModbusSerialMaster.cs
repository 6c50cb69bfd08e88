// Stand-in for NModbus's Modbus.Device, which no registry here serves: an RTU master over
// SerialPort with the one call the program makes, writing a single coil.
using System;
using System.IO.Ports;

namespace Modbus.Device
{
    public interface IModbusSerialMaster : IDisposable
    {
        void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value);
    }

    public class ModbusSerialMaster : IModbusSerialMaster
    {
        private readonly SerialPort port;

        private ModbusSerialMaster(SerialPort port)
        {
            this.port = port;
        }

        public static ModbusSerialMaster CreateRtu(SerialPort port) => new ModbusSerialMaster(port);

        /// <summary>
        /// No answer within the port's ReadTimeout throws TimeoutException.
        /// </summary>
        public void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value)
        {
            byte[] answer = Rtu.Transact(port, new byte[] { slaveAddress, 5, (byte)(coilAddress >> 8), (byte)coilAddress, (byte)(value ? 0xFF : 0), 0 });
            if ((answer[1] & 0x80) != 0)
                throw new InvalidOperationException($"Slave {slaveAddress} answered exception {answer[2]}");
        }

        public void Dispose() => port.Close();
    }
}
