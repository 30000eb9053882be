// Stand-in for the CMITech iris reader and its SDK (CMITech.UMXClient), which cannot be had here.
// It has only the members that TimecheckCollectRawConsole calls. A device is a file:
// <UMX_DEVICE_DIR>/<device address>.csv, one log a line:
// LogUID,Timestamp (yyyy-MM-dd HH:mm:ss),EventType,AdditionalData,SubjectUID,Info
// No file means no device: Connect throws DeviceNotFoundException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CMITech.UMXClient.Entities;

namespace CMITech.UMXClient
{
    public class DeviceNotFoundException : Exception
    {
        public DeviceNotFoundException(string message) : base(message) { }
    }

    public class InvalidSerialNumberException : Exception
    {
        public InvalidSerialNumberException(string message) : base(message) { }
    }

    public class Client
    {
        private readonly string m_address;
        private bool m_connected;

        public Client(string address, string serialNumber, bool ssl)
        {
            m_address = address;
        }

        private string DeviceFile
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("UMX_DEVICE_DIR") ?? ".", m_address + ".csv"); }
        }

        public bool IsConnected()
        {
            return m_connected;
        }

        public bool Connect(bool a, bool b, bool c, int timeout)
        {
            if (!File.Exists(DeviceFile))
                throw new DeviceNotFoundException("Device " + m_address + " not found.");
            m_connected = true;
            return true;
        }

        public bool StealConnect(bool a, bool b, bool c, int timeout)
        {
            return Connect(a, b, c, timeout);
        }

        public string GetConfigString(string key)
        {
            return m_address;
        }

        // The logs after the given LogUID.
        public List<Log> GetLogs(int logUID)
        {
            List<Log> logs = new List<Log>();
            foreach (string line in File.ReadAllLines(DeviceFile))
            {
                string[] f = line.Split(',');
                if (f.Length < 6)
                    continue;
                Log log = new Log
                {
                    LogUID = int.Parse(f[0]),
                    Timestamp = DateTime.ParseExact(f[1], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    EventType = f[2],
                    AdditionalData = f[3],
                    SubjectUID = f[4],
                    Info = f[5]
                };
                if (log.LogUID > logUID)
                    logs.Add(log);
            }
            return logs;
        }
    }
}

namespace CMITech.UMXClient.Entities
{
    public class Log
    {
        public string AdditionalData { get; set; }
        public string EventType { get; set; }
        public string Info { get; set; }
        public int LogUID { get; set; }
        public string SubjectUID { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
