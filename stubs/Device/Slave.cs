// Stand-in for the device: a Modbus RTU slave on a serial port, with a fixed number of holding
// registers and coils (zero at start) and one slave address. It serves functions 03, 05, 06 and
// 16, answers any other with exception 01 and an address past the end with exception 02, gives
// no answer to other slave addresses, and prints each request it serves.
// Usage: Device.exe PORT ADDRESS COUNT
using System;
using System.IO;
using System.IO.Ports;
using Modbus;

static class Slave
{
    static void Main(string[] args)
    {
        byte address = byte.Parse(args[1]);
        ushort[] registers = new ushort[int.Parse(args[2])];
        bool[] coils = new bool[registers.Length];
        SerialPort port = new SerialPort(args[0]);
        port.Open();
        Console.WriteLine($"device {address} on {args[0]}, {registers.Length} registers");
        while (true)
        {
            byte[] frame;
            try
            {
                frame = Rtu.Receive(port, true);
            }
            catch (IOException)
            {
                continue;
            }
            if (frame[0] != address)
                continue;
            byte function = frame[1];
            int start = frame.Length >= 6 ? frame[2] << 8 | frame[3] : 0;
            int value = frame.Length >= 6 ? frame[4] << 8 | frame[5] : 0;
            byte[] answer = frame;
            byte error = 0;
            if (function == 3 && start + value <= registers.Length)
            {
                answer = new byte[3 + 2 * value];
                answer[0] = address;
                answer[1] = function;
                answer[2] = (byte)(2 * value);
                for (int i = 0; i < value; i++)
                {
                    answer[3 + 2 * i] = (byte)(registers[start + i] >> 8);
                    answer[4 + 2 * i] = (byte)registers[start + i];
                }
            }
            else if (function == 5 && start < coils.Length)
                coils[start] = value == 0xFF00;
            else if (function == 6 && start < registers.Length)
                registers[start] = (ushort)value;
            else if (function == 16 && start + value <= registers.Length)
            {
                for (int i = 0; i < value; i++)
                    registers[start + i] = (ushort)(frame[7 + 2 * i] << 8 | frame[8 + 2 * i]);
                Array.Resize(ref answer, 6);
            }
            else
                error = (byte)(function == 3 || function == 5 || function == 6 || function == 16 ? 2 : 1);
            Console.WriteLine($"function {function:D2} at {start}, value or count {value}" + (error != 0 ? $": exception {error:D2}" : ""));
            if (error != 0)
                answer = new byte[] { address, (byte)(function | 0x80), error };
            Rtu.Send(port, answer);
        }
    }
}
