// Stand-in for the OsmModbusController library, which no registry here serves: a Modbus RTU
// master over SerialPort for holding registers, 32-bit values in two registers, high word first.
using System;
using System.IO.Ports;
using Modbus;
using OsmModbusController.Exceptions;

namespace OsmModbusController
{
    public class ModbusDriver
    {
        private readonly SerialPort port;

        public ModbusDriver(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            port = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
            HoldingRegister = new HoldingRegister(port);
        }

        /// <summary>
        /// Milliseconds to wait for an answer.
        /// </summary>
        public int TimeOut
        {
            set { port.ReadTimeout = port.WriteTimeout = value; }
        }

        public HoldingRegister HoldingRegister { get; }

        public void Connect() => port.Open();

        public void Disconnect() => port.Close();
    }

    public class HoldingRegister
    {
        private readonly SerialPort port;

        internal HoldingRegister(SerialPort port)
        {
            this.port = port;
        }

        public byte ReadByte(byte slave, UInt16 address) => (byte)Read(slave, address, 1)[0];

        public UInt16 ReadUInt16(byte slave, UInt16 address) => Read(slave, address, 1)[0];

        public Int16 ReadInt16(byte slave, UInt16 address) => (Int16)Read(slave, address, 1)[0];

        public UInt32 ReadUInt32(byte slave, UInt16 address)
        {
            UInt16[] words = Read(slave, address, 2);
            return (UInt32)(words[0] << 16 | words[1]);
        }

        public Int32 ReadInt32(byte slave, UInt16 address) => (Int32)ReadUInt32(slave, address);

        public void WriteByte(byte slave, UInt16 address, byte value) => Write(slave, address, value);

        public void WriteUInt16(byte slave, UInt16 address, UInt16 value) => Write(slave, address, value);

        public void WriteInt16(byte slave, UInt16 address, Int16 value) => Write(slave, address, (UInt16)value);

        public void WriteUInt32(byte slave, UInt16 address, UInt32 value) => Write(slave, address, (UInt16)(value >> 16), (UInt16)value);

        public void WriteInt32(byte slave, UInt16 address, Int32 value) => WriteUInt32(slave, address, (UInt32)value);

        private UInt16[] Read(byte slave, UInt16 address, byte count)
        {
            byte[] answer = Transact(new byte[] { slave, 3, (byte)(address >> 8), (byte)address, 0, count }, true);
            UInt16[] words = new UInt16[count];
            for (int i = 0; i < count; i++)
                words[i] = (UInt16)(answer[3 + 2 * i] << 8 | answer[4 + 2 * i]);
            return words;
        }

        /// <summary>
        /// One word goes by function 06, more by function 16.
        /// </summary>
        private void Write(byte slave, UInt16 address, params UInt16[] words)
        {
            byte[] request;
            if (words.Length == 1)
                request = new byte[] { slave, 6, (byte)(address >> 8), (byte)address, (byte)(words[0] >> 8), (byte)words[0] };
            else
            {
                request = new byte[7 + 2 * words.Length];
                request[0] = slave;
                request[1] = 16;
                request[2] = (byte)(address >> 8);
                request[3] = (byte)address;
                request[5] = (byte)words.Length;
                request[6] = (byte)(2 * words.Length);
                for (int i = 0; i < words.Length; i++)
                {
                    request[7 + 2 * i] = (byte)(words[i] >> 8);
                    request[8 + 2 * i] = (byte)words[i];
                }
            }
            Transact(request, false);
        }

        private byte[] Transact(byte[] request, bool reading)
        {
            byte[] answer;
            try
            {
                answer = Rtu.Transact(port, request);
            }
            catch (TimeoutException)
            {
                throw new DeviceIsNotRespondingException($"Device {request[0]} is not responding");
            }
            if ((answer[1] & 0x80) == 0)
                return answer;
            string message = $"Register {request[2] << 8 | request[3]}: exception {answer[2]}";
            if (reading)
                throw new RegisterReadingException(message);
            throw new RegisterWritingException(message);
        }
    }
}

namespace OsmModbusController.Exceptions
{
    public class DeviceIsNotRespondingException : Exception
    {
        public DeviceIsNotRespondingException(string message) : base(message) { }
    }

    public class RegisterReadingException : Exception
    {
        public RegisterReadingException(string message) : base(message) { }
    }

    public class RegisterWritingException : Exception
    {
        public RegisterWritingException(string message) : base(message) { }
    }
}
