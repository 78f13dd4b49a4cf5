// Stand-in for the Bluetooth stack: not the stack itself. The radio and the devices it knows come
// from a small text file (see btdevices.txt), whose path is taken from the BTMSTACK_DEVICE_FILE
// environment variable, else btdevices.txt beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BTMStack
{
    internal static class StackFile
    {
        public static string Path
        {
            get
            {
                return Environment.GetEnvironmentVariable("BTMSTACK_DEVICE_FILE")
                    ?? System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "btdevices.txt");
            }
        }

        /// <summary>
        /// The lines that start with the keyword, split into at most count fields after it; the
        /// last field keeps its spaces. No file: no lines.
        /// </summary>
        public static List<string[]> Read(string keyword, int count)
        {
            List<string[]> found = new List<string[]>();
            if (!File.Exists(Path))
            {
                return found;
            }
            foreach (string line in File.ReadAllLines(Path))
            {
                string[] fields = line.Trim().Split(new[] { ' ', '\t' }, count + 1, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == count + 1 && fields[0] == keyword)
                {
                    found.Add(fields.Skip(1).ToArray());
                }
            }
            return found;
        }

        public static long ToLong(string address)
        {
            return Convert.ToInt64(address.Replace(":", ""), 16);
        }

        /// <summary>
        /// The address as the stack hands it over: six boxed bytes, least significant first.
        /// </summary>
        public static object[] ToArray(long address)
        {
            object[] bytes = new object[6];
            for (int i = 0; i < 6; i++)
            {
                bytes[i] = (byte)(address >> (8 * i));
            }
            return bytes;
        }

        public static long ToLong(object[] address)
        {
            long value = 0;
            for (int i = 0; i < 6; i++)
            {
                value |= (long)(byte)address[i] << (8 * i);
            }
            return value;
        }

        public static string[] FindDevice(long address)
        {
            return Read("device", 3).FirstOrDefault(d => ToLong(d[0]) == address);
        }

        /// <summary>
        /// The channel of the device's record for that service, or null where it has none.
        /// </summary>
        public static uint? FindService(long address, Guid service)
        {
            string[] record = Read("service", 3).FirstOrDefault(s => ToLong(s[0]) == address && new Guid(s[1]) == service);
            return record == null ? (uint?)null : uint.Parse(record[2]);
        }

        public static uint ParseClass(string text)
        {
            return Convert.ToUInt32(text, 16);
        }
    }
}
