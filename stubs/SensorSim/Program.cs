// Sensor stand-in: a console program on the far end of a pty pair, serving the sensors of a data
// file (sensors.txt shows the format) to the BACnet library stand-in in stubs/BACnet. It answers
// Who-Is, reads of object list, object name and present value, and writes, printing each request
// it serves. It reads the file for every request, so a value edited while connected shows on the
// next poll, and writes the file back after every write.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SensorSim
{
    public static class Program
    {
        private const string PROP_OBJECT_LIST = "76";
        private const string PROP_OBJECT_NAME = "77";
        private const string PROP_PRESENT_VALUE = "85";
        private const string MAC_ID_OBJECT = "2.1";
        private static readonly Dictionary<string, int> Tags = new Dictionary<string, int>
        {
            { "unsigned", 2 }, { "real", 4 }, { "string", 7 }, { "enumerated", 9 }
        };

        private class Sensor
        {
            public int Mac;
            public uint DeviceId;
            public int Line;
            public List<string[]> Objects = new List<string[]>();
            public List<int> ObjectLines = new List<int>();
        }

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: SensorSim <serial device> <sensors file>");
                return 2;
            }
            Serve(args[0], args[1]);
            return 0;
        }

        public static void Serve(string port, string dataFile)
        {
            using (var input = new FileStream(port, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
            using (var output = new FileStream(port, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                var line = new StringBuilder();
                var buffer = new byte[256];
                int count;
                while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (buffer[i] != '\n')
                        {
                            line.Append((char)buffer[i]);
                            continue;
                        }
                        Console.WriteLine(line);
                        foreach (string answer in Answer(line.ToString().Trim(), dataFile))
                        {
                            byte[] bytes = Encoding.ASCII.GetBytes(answer + "\n");
                            output.Write(bytes, 0, bytes.Length);
                            output.Flush();
                        }
                        line.Clear();
                    }
                }
            }
        }

        private static IEnumerable<string> Answer(string request, string dataFile)
        {
            string[] lines = File.ReadAllLines(dataFile);
            List<Sensor> sensors = Load(lines);
            string[] words = request.Split(' ');
            if (words[0] == "WHOIS")
            {
                int source = int.Parse(words[1]), maxMaster = int.Parse(words[2]);
                return sensors.Where(s => s.Mac > source && s.Mac <= maxMaster).Select(s => "IAM " + s.Mac + " " + s.DeviceId).ToList();
            }
            if (words.Length < 5)
                return new string[0];
            // Nobody answers a request to a MAC that no sensor has.
            Sensor sensor = sensors.FirstOrDefault(s => s.Mac.ToString() == words[2]);
            if (sensor == null)
                return new string[0];
            string id = words[1], objectId = words[3], property = words[4];
            int index = sensor.Objects.FindIndex(o => o[1] + "." + o[2] == objectId);
            string answer = null;
            if (words[0] == "READ" && objectId == "8." + sensor.DeviceId)
            {
                if (property == PROP_OBJECT_LIST)
                    answer = "|12:" + objectId + string.Concat(sensor.Objects.Select(o => "|12:" + o[1] + "." + o[2]));
                else if (property == PROP_OBJECT_NAME)
                    answer = "|7:F500 " + sensor.DeviceId;
            }
            else if (words[0] == "READ" && index >= 0)
            {
                string[] o = sensor.Objects[index];
                if (property == PROP_OBJECT_NAME)
                    answer = "|7:" + o[3];
                else if (property == PROP_PRESENT_VALUE)
                    answer = "|" + Tags[o[4]] + ":" + o[5];
            }
            else if (words[0] == "WRITE" && index >= 0 && property == PROP_PRESENT_VALUE && words.Length > 5)
            {
                string[] o = sensor.Objects[index];
                string value = string.Join(" ", words.Skip(5)).Split(new[] { ':' }, 2)[1];
                // The value is stored as text whatever tag it came with, keeping the object's own
                // type. A BACnet device rejects a present-value write of the wrong datatype with
                // an error.
                lines[sensor.ObjectLines[index]] = string.Join("|", o.Take(5)) + "|" + value;
                if (objectId == MAC_ID_OBJECT)
                    lines[sensor.Line] = "sensor|" + sensor.Mac + "|" + (uint)float.Parse(value, CultureInfo.InvariantCulture);
                File.WriteAllLines(dataFile, lines);
                answer = string.Empty;
            }
            return new[] { answer == null ? "NAK " + id : "ACK " + id + answer };
        }

        private static List<Sensor> Load(string[] lines)
        {
            var sensors = new List<Sensor>();
            for (int i = 0; i < lines.Length; i++)
            {
                string[] fields = lines[i].Split('|');
                if (fields[0] == "sensor" && fields.Length == 3)
                    sensors.Add(new Sensor { Mac = int.Parse(fields[1]), DeviceId = uint.Parse(fields[2]), Line = i });
                else if (fields[0] == "object" && fields.Length == 6 && sensors.Count > 0)
                {
                    sensors.Last().Objects.Add(fields);
                    sensors.Last().ObjectLines.Add(i);
                }
            }
            return sensors;
        }
    }
}
