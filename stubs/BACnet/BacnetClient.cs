// Stand-in for the System.IO.BACnet library's client and MS/TP transport: only the members the
// program calls. It opens the serial device as a file (Mono's SerialPort cannot open a pty) and
// exchanges short request and answer lines with the sensor stand-in (stubs/SensorSim):
//   WHOIS src maxMaster                        -> IAM mac deviceId (one line per sensor)
//   READ id mac type instance property         -> ACK id|tag:value|...  or  NAK id
//   WRITE id mac type instance property tag:value -> ACK id  or  NAK id
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace System.IO.BACnet
{
    public class BacnetMstpProtocolTransport
    {
        public string PortName { get; }
        public int BaudRate { get; }
        public byte SourceAddress { get; }
        public byte MaxMaster { get; }
        private FileStream _input;
        private FileStream _output;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int poll([In, Out] PollFd[] fds, UIntPtr nfds, int timeout);

        public BacnetMstpProtocolTransport(string port, int baudRate, byte sourceAddress, byte maxMaster)
        {
            PortName = port;
            BaudRate = baudRate;
            SourceAddress = sourceAddress;
            MaxMaster = maxMaster;
        }

        internal void Start()
        {
            // BaudRate is never applied; the library's transport opens a serial port at that rate
            // and runs MS/TP framing and token passing.
            _output = new FileStream(PortName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            _input = new FileStream(PortName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
        }

        internal void Send(string line)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(line + "\n");
            lock (_output)
            {
                _output.Write(bytes, 0, bytes.Length);
                _output.Flush();
            }
        }

        /// <summary>
        /// Reads what has arrived, waiting at most timeout ms; 0 when nothing came.
        /// </summary>
        internal int Receive(byte[] buffer, int timeout)
        {
            var fds = new[] { new PollFd { fd = _input.SafeFileHandle.DangerousGetHandle().ToInt32(), events = 1 } };
            if (poll(fds, (UIntPtr)1, timeout) <= 0)
                return 0;
            return _input.Read(buffer, 0, buffer.Length);
        }

        internal void Close()
        {
            _input?.Dispose();
            _output?.Dispose();
        }
    }

    public class BacnetClient : IDisposable
    {
        public delegate void IamHandler(BacnetClient sender, BacnetAddress adr, uint device_id, uint max_apdu, BacnetSegmentations segmentation, ushort vendor_id);
        public event IamHandler OnIam;

        private readonly BacnetMstpProtocolTransport _transport;
        private readonly int _timeout;
        private readonly int _retries;
        private readonly object _requestLock = new object();
        private readonly AutoResetEvent _answered = new AutoResetEvent(false);
        private Thread _reader;
        private volatile bool _disposed;
        private int _invokeId;
        private string _answer;

        public BacnetClient(BacnetMstpProtocolTransport transport, int timeout, int retries)
        {
            _transport = transport;
            _timeout = timeout;
            _retries = retries;
        }

        public void Start()
        {
            _transport.Start();
            _reader = new Thread(ReadLines) { IsBackground = true, Name = "BACnet MS/TP reader" };
            _reader.Start();
        }

        public void WhoIs()
        {
            _transport.Send("WHOIS " + _transport.SourceAddress + " " + _transport.MaxMaster);
        }

        public bool ReadPropertyRequest(BacnetAddress adr, BacnetObjectId objectId, BacnetPropertyIds propertyId, out IList<BacnetValue> valueList)
        {
            valueList = Request("READ", adr, objectId, propertyId, string.Empty);
            return valueList != null;
        }

        public Task<IList<BacnetValue>> ReadPropertyAsync(BacnetAddress adr, BacnetObjectId objectId, BacnetPropertyIds propertyId)
        {
            return Task.Run(() =>
            {
                if (!ReadPropertyRequest(adr, objectId, propertyId, out IList<BacnetValue> values))
                    throw new Exception("Read of " + propertyId + " failed");
                return values;
            });
        }

        public bool WritePropertyRequest(BacnetAddress adr, BacnetObjectId objectId, BacnetPropertyIds propertyId, IEnumerable<BacnetValue> valueList)
        {
            // Only the first value is sent in this stub, while the library's WritePropertyRequest
            // encodes every value in the list.
            return Request("WRITE", adr, objectId, propertyId, " " + valueList.First().Encode()) != null;
        }

        /// <summary>
        /// Sends one request, waiting up to the timeout for its answer, at most retries times;
        /// null when the sensor refused it or never answered.
        /// </summary>
        private IList<BacnetValue> Request(string verb, BacnetAddress adr, BacnetObjectId objectId, BacnetPropertyIds propertyId, string value)
        {
            lock (_requestLock)
            {
                for (int attempt = 0; attempt < _retries && !_disposed; attempt++)
                {
                    int id = Interlocked.Increment(ref _invokeId);
                    _answer = null;
                    _answered.Reset();
                    _transport.Send(verb + " " + id + " " + adr.adr[0] + " " + objectId + " " + (uint)propertyId + value);
                    while (_answered.WaitOne(_timeout))
                    {
                        string[] parts = _answer.Split('|');
                        if (parts[0] == "NAK " + id)
                            return null;
                        if (parts[0] == "ACK " + id)
                            return parts.Skip(1).Select(BacnetValue.Decode).ToList();
                    }
                }
                return null;
            }
        }

        private void ReadLines()
        {
            var line = new StringBuilder();
            var buffer = new byte[256];
            while (!_disposed)
            {
                int count;
                try
                {
                    count = _transport.Receive(buffer, 200);
                }
                catch (Exception)
                {
                    return;
                }
                for (int i = 0; i < count; i++)
                {
                    char c = (char)buffer[i];
                    if (c != '\n')
                    {
                        if (c != '\r') line.Append(c);
                        continue;
                    }
                    HandleLine(line.ToString());
                    line.Clear();
                }
            }
        }

        private void HandleLine(string line)
        {
            string[] words = line.Split(' ');
            // Every I-Am here reports max APDU 480, no segmentation and vendor ID 0, unlike the
            // library, which passes the values the device sent.
            if (words[0] == "IAM" && words.Length == 3)
            {
                var adr = new BacnetAddress(byte.Parse(words[1]));
                uint deviceId = uint.Parse(words[2]);
                // Raised off the reading thread: a handler may wait and read before it returns.
                ThreadPool.QueueUserWorkItem(_ => OnIam?.Invoke(this, adr, deviceId, 480, BacnetSegmentations.SEGMENTATION_NONE, 0));
            }
            else if (words[0] == "ACK" || words[0] == "NAK")
            {
                _answer = line;
                _answered.Set();
            }
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _reader?.Join(1000);
            _transport.Close();
        }
    }
}
