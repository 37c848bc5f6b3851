// Stand-in for the Baumer camera SDK's .NET interface (BGAPI2): a plain stand-in camera behind only
// the members that BonmerCameraPart calls. One system, one interface, one device with a node map
// that keeps what is written to it, and a data stream whose queued buffers are filled, once
// acquisition is started, by a software trigger when trigger mode is on, or ten times a second
// when it is off, with a known scene (channel c of pixel x, y is x * (c + 1) + y, modulo 256),
// then handed out through the new-buffer event on another thread or by GetFilledBuffer.
// Environment variables: BGAPI_DEVICES (0 finds no camera, default 1), BGAPI_PIXELFORMAT (Mono8 or
// RGB8, default Mono8) and BGAPI_INCOMPLETE_FRAMES (how many first frames come incomplete, default
// 0). A production machine references the vendor's own assembly instead.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using BGAPI2.Events;

namespace BGAPI2
{
    /// <summary>
    /// A list of the stand-in's objects by name; Refresh finds its one object.
    /// </summary>
    public class ObjectList<T> : Dictionary<string, T>
    {
        private readonly Func<T> _find;

        internal ObjectList(Func<T> find)
        {
            _find = find;
        }

        public void Refresh(ulong timeout = 0)
        {
            T found;
            if (Count == 0 && (found = _find()) != null)
            {
                Add(typeof(T).Name + Count, found);
            }
        }
    }

    public class SystemList : ObjectList<System>
    {
        private SystemList() : base(() => new System()) { }

        public static SystemList Instance { get; } = new SystemList();
    }

    public class InterfaceList : ObjectList<Interface>
    {
        internal InterfaceList() : base(() => new Interface()) { }
    }

    public class DeviceList : ObjectList<Device>
    {
        internal DeviceList() : base(() => Environment.GetEnvironmentVariable("BGAPI_DEVICES") == "0" ? null : new Device()) { }
    }

    public class DataStreamList : ObjectList<DataStream>
    {
        internal DataStreamList(Device device) : base(() => new DataStream(device)) { }
    }

    public class System
    {
        public string DisplayName { get { return "Stand-in system"; } }
        public InterfaceList Interfaces { get; } = new InterfaceList();
        public void Open() { }
        public void Close() { }
    }

    public class Interface
    {
        public string DisplayName { get { return "Stand-in interface"; } }
        public DeviceList Devices { get; } = new DeviceList();
        public bool IsOpen { get; private set; }
        public void Open() { IsOpen = true; }
        public void Close() { IsOpen = false; }
    }

    public class Device
    {
        internal bool Acquiring;

        public Device()
        {
            DataStreams = new DataStreamList(this);
            Node selector = new Node("BalanceRatioSelector", "Red");
            RemoteNodeList = new NodeMap(
                new Node("Width", 640.0), new Node("Height", 480.0),
                new Node("PixelFormat", Environment.GetEnvironmentVariable("BGAPI_PIXELFORMAT") ?? "Mono8"),
                new Node("ExposureTime", 5000.0), new Node("TriggerMode", "Off"),
                new Node("TriggerSoftware", null, null, () => DataStreams.Values.First().Trigger()),
                new Node("AcquisitionStart", null, null, () => Acquiring = true),
                new Node("AcquisitionStop", null, null, () => Acquiring = false),
                new Node("LineSelector", "Line0"), new Node("LineSource", "Off"), new Node("LineInverter", false),
                selector, new Node("BalanceRatio", 1.0, selector),
                new Node("BlackLevel", 0.0), new Node("Saturation", 1.0), new Node("Hue", 0.0));
        }

        public string DisplayName { get { return "Stand-in camera"; } }
        public bool IsOpen { get; private set; }
        public DataStreamList DataStreams { get; }
        public NodeMap RemoteNodeList { get; }

        public void Open()
        {
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }

        public NodeMap GetRemoteNodeList()
        {
            return RemoteNodeList;
        }
    }

    public class NodeMap
    {
        private readonly List<Node> _nodes;

        internal NodeMap(params Node[] nodes)
        {
            _nodes = nodes.ToList();
        }

        public Node this[string name]
        {
            get { return _nodes.FirstOrDefault(n => n.Name == name) ?? throw new KeyNotFoundException("no node " + name); }
        }

        public Node this[ulong index]
        {
            get { return _nodes[(int)index]; }
        }

        public ulong Count
        {
            get { return (ulong)_nodes.Count; }
        }

        public bool GetNodePresent(string name)
        {
            return _nodes.Any(n => n.Name == name);
        }
    }

    /// <summary>
    /// A feature: a value, kept for each entry of its selector where it has one, or a command.
    /// </summary>
    public class Node
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly object _default;
        private readonly Node _selector;
        private readonly Action _command;

        internal Node(string name, object value, Node selector = null, Action command = null)
        {
            Name = name;
            _default = value;
            _selector = selector;
            _command = command;
        }

        public string Name { get; }

        public object Value
        {
            get
            {
                object value;
                return _values.TryGetValue(Key, out value) ? value : _default;
            }
            set
            {
                if (_command != null)
                {
                    throw new InvalidOperationException(Name + " is a command");
                }
                _values[Key] = value;
            }
        }

        private string Key
        {
            get { return _selector == null ? string.Empty : Convert.ToString(_selector.Value); }
        }

        public void Execute()
        {
            if (_command == null)
            {
                throw new InvalidOperationException(Name + " is not a command");
            }
            _command();
        }
    }

    public class DataStream
    {
        private const int FrameRate = 10;
        private static int _incompleteFrames = int.TryParse(Environment.GetEnvironmentVariable("BGAPI_INCOMPLETE_FRAMES"), out _incompleteFrames) ? _incompleteFrames : 0;
        private readonly Device _device;
        private readonly ConcurrentQueue<Buffer> _queued = new ConcurrentQueue<Buffer>();
        private readonly BlockingCollection<Buffer> _filled = new BlockingCollection<Buffer>();
        private CancellationTokenSource _cancel = new CancellationTokenSource();
        private bool _acquiring, _eventHandler;
        private Timer _freeRun;

        internal DataStream(Device device)
        {
            _device = device;
            BufferList = new BufferList(this);
        }

        public bool IsOpen { get; private set; }
        public BufferList BufferList { get; }
        public event EventHandler<NewBufferEventArgs> NewBufferEvent;

        internal ulong PayloadSize
        {
            get { return (ulong)((double)_device.RemoteNodeList["Width"].Value * (double)_device.RemoteNodeList["Height"].Value * 3); }
        }

        public void Open()
        {
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }

        public void StartAcquisition()
        {
            _acquiring = true;
            _freeRun = new Timer(state => Trigger("Off"), null, 0, 1000 / FrameRate);
        }

        /// <summary>
        /// Waits for a frame being filled, so that no buffer is written once it returns.
        /// </summary>
        public void StopAcquisition()
        {
            lock (_queued)
            {
                _acquiring = false;
                _freeRun.Dispose();
            }
        }

        /// <summary>
        /// Takes every buffer out of the queues; none is filled until it is queued again.
        /// </summary>
        internal void Discard()
        {
            Buffer buffer;
            while (_queued.TryDequeue(out buffer) || _filled.TryTake(out buffer))
            {
            }
        }

        public void RegisterNewBufferEvent(EventMode mode)
        {
            _eventHandler = mode == EventMode.EVENT_HANDLER;
        }

        /// <summary>
        /// Waits up to timeout milliseconds for a filled buffer; null when none comes or the wait is
        /// cancelled.
        /// </summary>
        public Buffer GetFilledBuffer(ulong timeout)
        {
            Buffer buffer;
            try
            {
                return _filled.TryTake(out buffer, (int)timeout, _cancel.Token) ? buffer : null;
            }
            catch (OperationCanceledException)
            {
                return null;
            }
        }

        public void CancelGetFilledBuffer()
        {
            CancellationTokenSource cancel = _cancel;
            _cancel = new CancellationTokenSource();
            cancel.Cancel();
        }

        internal void Queue(Buffer buffer)
        {
            _queued.Enqueue(buffer);
        }

        /// <summary>
        /// Fills the next queued buffer with a frame and hands it out, when the trigger mode is
        /// mode; with no buffer queued the frame is lost.
        /// </summary>
        internal void Trigger(string mode = "On")
        {
            lock (_queued)
            {
                Fill(mode);
            }
        }

        private void Fill(string mode)
        {
            Buffer buffer;
            if (!_acquiring || !_device.Acquiring || (string)_device.RemoteNodeList["TriggerMode"].Value != mode || !_queued.TryDequeue(out buffer))
            {
                return;
            }
            int width = (int)(double)_device.RemoteNodeList["Width"].Value, height = (int)(double)_device.RemoteNodeList["Height"].Value;
            string format = (string)_device.RemoteNodeList["PixelFormat"].Value;
            int channels = format == "Mono8" ? 1 : 3;
            byte[] frame = new byte[width * height * channels];
            for (int i = 0; i < frame.Length; i++)
            {
                int pixel = i / channels;
                frame[i] = (byte)((pixel % width) * (i % channels + 1) + pixel / width);
            }
            Marshal.Copy(frame, 0, buffer.MemPtr, frame.Length);
            buffer.Fill((ulong)width, (ulong)height, format, (ulong)frame.Length, Interlocked.Decrement(ref _incompleteFrames) >= 0);
            if (_eventHandler)
            {
                ThreadPool.QueueUserWorkItem(state => NewBufferEvent?.Invoke(this, new NewBufferEventArgs(buffer)));
            }
            else
            {
                _filled.Add(buffer);
            }
        }
    }

    /// <summary>
    /// The buffers announced to a data stream; each gets memory for one frame when added.
    /// </summary>
    public class BufferList : Dictionary<string, Buffer>
    {
        private readonly DataStream _stream;

        internal BufferList(DataStream stream)
        {
            _stream = stream;
        }

        public void Add(Buffer buffer)
        {
            buffer.Announce(_stream, Marshal.AllocHGlobal((int)_stream.PayloadSize));
            Add("Buffer" + Count, buffer);
        }

        public void DiscardAllBuffers()
        {
            _stream.Discard();
        }

        /// <summary>
        /// Takes a buffer off the list and frees its memory.
        /// </summary>
        public void RevokeBuffer(Buffer buffer)
        {
            Remove(this.First(item => item.Value == buffer).Key);
            Marshal.FreeHGlobal(buffer.MemPtr);
        }
    }

    public class Buffer
    {
        private DataStream _stream;

        public IntPtr MemPtr { get; private set; }
        public ulong Width { get; private set; }
        public ulong Height { get; private set; }
        public string PixelFormat { get; private set; }
        public ulong SizeFilled { get; private set; }
        public bool IsIncomplete { get; private set; }

        /// <summary>
        /// Hands the buffer back to its data stream to be filled again.
        /// </summary>
        public void QueueBuffer()
        {
            _stream.Queue(this);
        }

        internal void Announce(DataStream stream, IntPtr memory)
        {
            _stream = stream;
            MemPtr = memory;
        }

        internal void Fill(ulong width, ulong height, string pixelFormat, ulong size, bool incomplete)
        {
            Width = width;
            Height = height;
            PixelFormat = pixelFormat;
            SizeFilled = size;
            IsIncomplete = incomplete;
        }
    }

    public class ImageProcessor
    {
        public static ImageProcessor Instance { get; } = new ImageProcessor();

        /// <summary>
        /// An image over the caller's memory, which it does not own.
        /// </summary>
        public Image CreateImage(uint width, uint height, string pixelFormat, IntPtr buffer, ulong bufferSize)
        {
            return new Image(width, height, pixelFormat, buffer, false);
        }
    }

    public class Image
    {
        private readonly uint _width, _height;
        private readonly string _pixelFormat;
        private readonly bool _owned;

        internal Image(uint width, uint height, string pixelFormat, IntPtr buffer, bool owned)
        {
            _width = width;
            _height = height;
            _pixelFormat = pixelFormat;
            Buffer = buffer;
            _owned = owned;
        }

        public IntPtr Buffer { get; private set; }

        /// <summary>
        /// Converts an RGB8 or BGR8 image to BGR8 in memory of its own.
        /// </summary>
        public Image TransformImage(string pixelFormat)
        {
            if (pixelFormat != "BGR8" || (_pixelFormat != "RGB8" && _pixelFormat != "BGR8"))
            {
                throw new NotSupportedException("cannot transform " + _pixelFormat + " to " + pixelFormat);
            }
            byte[] source = new byte[_width * _height * 3], target = new byte[source.Length];
            Marshal.Copy(Buffer, source, 0, source.Length);
            for (int i = 0; i < source.Length; i++)
            {
                target[i] = source[i - i % 3 + _pixelFormat.IndexOf("BGR"[i % 3])];
            }
            IntPtr memory = Marshal.AllocHGlobal(target.Length);
            Marshal.Copy(target, 0, memory, target.Length);
            return new Image(_width, _height, pixelFormat, memory, true);
        }

        public void Release()
        {
            if (_owned)
            {
                Marshal.FreeHGlobal(Buffer);
                Buffer = IntPtr.Zero;
            }
        }
    }
}

namespace BGAPI2.Events
{
    public enum EventMode
    {
        EVENT_HANDLER,
    }

    public class NewBufferEventArgs : EventArgs
    {
        public NewBufferEventArgs(Buffer buffer)
        {
            BufferObj = buffer;
        }

        public Buffer BufferObj { get; }
    }
}
