// Stand-in shared by the Modbus library stand-ins and the device stand-in: Modbus RTU framing
// over System.IO.Ports.SerialPort, with the CRC-16 that closes each frame.
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace Modbus
{
    public static class Rtu
    {
        public static ushort Crc(byte[] frame, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= frame[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        /// <summary>
        /// Sends the frame (address, function, data) with its CRC, low byte first.
        /// </summary>
        public static void Send(SerialPort port, byte[] frame)
        {
            ushort crc = Crc(frame, frame.Length);
            byte[] buffer = new byte[frame.Length + 2];
            frame.CopyTo(buffer, 0);
            buffer[frame.Length] = (byte)crc;
            buffer[frame.Length + 1] = (byte)(crc >> 8);
            port.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Reads one request or answer, its length told by the function code, and returns it
        /// without the CRC. A read past the port's ReadTimeout throws TimeoutException.
        /// </summary>
        public static byte[] Receive(SerialPort port, bool request)
        {
            byte[] frame = new byte[256];
            ReadFully(port, frame, 0, 2);
            byte function = frame[1];
            int done = 2, length;
            if ((function & 0x80) != 0)
                length = 5;
            else if (function == 3 && !request)
            {
                ReadFully(port, frame, 2, 1);
                done = 3;
                length = 5 + frame[2];
            }
            else if (function == 16 && request)
            {
                ReadFully(port, frame, 2, 5);
                done = 7;
                length = 9 + frame[6];
            }
            else if (function == 3 || function == 5 || function == 6 || function == 16)
                length = 8;
            else
            {
                // An unknown function has no known length: take what has arrived.
                Thread.Sleep(50);
                length = System.Math.Min(frame.Length, 2 + port.BytesToRead);
            }
            ReadFully(port, frame, done, length - done);
            if (length < 4 || Crc(frame, length - 2) != (frame[length - 2] | frame[length - 1] << 8))
                throw new IOException("Modbus frame with a bad CRC");
            System.Array.Resize(ref frame, length - 2);
            return frame;
        }

        /// <summary>
        /// Sends a request and returns the answer; an exception answer has 0x80 in its function.
        /// </summary>
        public static byte[] Transact(SerialPort port, byte[] request)
        {
            port.DiscardInBuffer();
            Send(port, request);
            return Receive(port, false);
        }

        private static void ReadFully(SerialPort port, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int read = port.Read(buffer, offset, count);
                offset += read;
                count -= read;
            }
        }
    }
}
