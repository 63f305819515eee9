// Stand-in for the VisionSDK: Impact vision devices are hardware, so discovery reads them from a
// plain text file named by the environment variable IMPACT_DEVICES (see README.md), one line each:
//   device;<name>;<address>
//   input;<name>;<type 1 bool, 2 int, 3 double, 4 string>;<current value>
// An input line belongs to the device above it. A read returns the value the file holds at that
// moment; a device that is no longer in the file does not answer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace VisionSDK
{
    public class OPCToolInput
    {
        public string Name;
        public int DataType;
        internal string Value;
    }

    public class VisionDevice
    {
        public string Name { get; private set; }

        public string Address { get; private set; }

        public OPCToolInput[] OPCToolInputs { get; private set; }

        public static VisionDevice[] Discover()
        {
            List<VisionDevice> devices = new List<VisionDevice>();
            List<OPCToolInput> inputs = null;
            string path = Environment.GetEnvironmentVariable("IMPACT_DEVICES");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return devices.ToArray();
            }
            foreach (string line in File.ReadAllLines(path))
            {
                string[] field = line.Split(';');
                if (field[0] == "device" && field.Length >= 3)
                {
                    inputs = new List<OPCToolInput>();
                    devices.Add(new VisionDevice { Name = field[1], Address = field[2] });
                }
                else if (field[0] == "input" && field.Length >= 4 && inputs != null)
                {
                    inputs.Add(new OPCToolInput { Name = field[1], DataType = int.Parse(field[2], CultureInfo.InvariantCulture), Value = string.Join(";", field, 3, field.Length - 3) });
                    devices[devices.Count - 1].OPCToolInputs = inputs.ToArray();
                }
            }
            foreach (VisionDevice device in devices)
            {
                device.OPCToolInputs = device.OPCToolInputs ?? new OPCToolInput[0];
            }
            return devices.ToArray();
        }

        /// <summary>
        /// The input's value now, as bool, int, double or string by its type.
        /// </summary>
        public object ReadOPCToolInput(string name)
        {
            foreach (VisionDevice device in Discover())
            {
                if (device.Name != Name || device.Address != Address)
                {
                    continue;
                }
                foreach (OPCToolInput input in device.OPCToolInputs)
                {
                    if (input.Name == name)
                    {
                        switch (input.DataType)
                        {
                        case 1:
                            return bool.Parse(input.Value);
                        case 2:
                            return int.Parse(input.Value, CultureInfo.InvariantCulture);
                        case 3:
                            return double.Parse(input.Value, CultureInfo.InvariantCulture);
                        case 4:
                            return input.Value;
                        }
                        throw new InvalidDataException("tool input " + name + " has an unknown type");
                    }
                }
                throw new KeyNotFoundException("no tool input " + name);
            }
            throw new IOException("device " + Name + " does not answer");
        }
    }
}
