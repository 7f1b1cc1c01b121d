// Stand-in for the camera SDK (namespace BGAPI2), not the real SDK. One GigE ("GEV") and one
// USB3 ("U3V") system with one interface each; each interface has one camera while the image
// folder holds images. A camera plays the folder's images back, cycling, at the frame rate set,
// or one frame per trigger. Settings (environment variables):
//   BGAPI2_CAMERA_DIR       the image folder (default: camera/ beside the program)
//   BGAPI2_GEV_PIXELFORMAT  the GigE camera's pixel format (default BayerRG8)
//   BGAPI2_U3V_PIXELFORMAT  the USB3 camera's pixel format (default RGB8)
// Pixel formats: Mono8, Mono12, BayerRG8, RGB8, BGR8.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using BGAPI2.Events;

namespace BGAPI2
{
    public class SystemList : Dictionary<string, System>
    {
        public static SystemList Instance { get; private set; }

        /// <summary>
        /// The path is ignored here and the list starts empty, and Refresh then always adds the
        /// same two fixed systems. The SDK instead loads the transport-layer producers found at
        /// that path, and Refresh reports those.
        /// </summary>
        public static void CreateInstanceFromPath(string path) { Instance = new SystemList(); }

        public void Refresh()
        {
            if (Count != 0) return;
            Add("GEV_System", new System("GEV"));
            Add("U3V_System", new System("U3V"));
        }
    }

    public class System
    {
        internal System(string tlType)
        {
            TLType = tlType;
            Interfaces = new InterfaceList(this);
            if (tlType != "GEV") return;
            // Action commands: the system sends ActionCommandWrite to its cameras whose keys match.
            NodeList.Integer("ActionInterfaceIPSelector", 0, 0, 0);
            Node ip = NodeList.Integer("ActionInterfaceIP", 0, writeable: false);
            Node add = NodeList.Integer("ActionInterfaceIPAdd", 0);
            add.Changed = () => ip.Set(add.Value);
            NodeList.Command("ActionInterfaceIPRemove", () => ip.Set(0L));
            NodeList.Integer("ActionDeviceKey", 0);
            NodeList.Integer("ActionGroupKey", 0);
            NodeList.Integer("ActionGroupMask", 0);
            NodeList.Command("ActionCommandWrite", () =>
            {
                foreach (Device device in Interfaces.Values.SelectMany(i => i.Devices.Values).Where(d => d.IsOpen))
                {
                    if ((long)device.RemoteNodeList["ActionDeviceKey"].Value == (long)NodeList["ActionDeviceKey"].Value
                        && (long)device.RemoteNodeList["ActionGroupKey"].Value == (long)NodeList["ActionGroupKey"].Value
                        && ((long)device.RemoteNodeList["ActionGroupMask"].Value & (long)NodeList["ActionGroupMask"].Value) != 0)
                        device.Trigger();
                }
            });
        }

        public string TLType { get; }
        public string Version { get { return "stand-in 1.0"; } }
        public string PathName { get { return "stand-in " + TLType + " producer"; } }
        public NodeMap NodeList { get; } = new NodeMap();
        public InterfaceList Interfaces { get; }
        public bool IsOpen { get; private set; }

        public void Open() { IsOpen = true; }
        public void Close() { IsOpen = false; }
    }

    public class InterfaceList : Dictionary<string, Interface>
    {
        private readonly System parent;

        internal InterfaceList(System parent) { this.parent = parent; }

        public void Refresh(ulong timeout)
        {
            if (Count == 0) Add(parent.TLType + "_Interface", new Interface(parent.TLType));
        }
    }

    public class Interface : InterfaceEventControl
    {
        internal Interface(string tlType)
        {
            TLType = tlType;
            Devices = new DeviceList(this);
            if (tlType != "GEV") return;
            NodeList.Integer("GevInterfaceSubnetIPAddress", 0x7F000001); // 127.0.0.1
            NodeList.Integer("GevInterfaceSubnetMask", 0xFF000000); // 255.0.0.0
        }

        public string TLType { get; }
        public string DisplayName { get { return "stand-in " + TLType + " interface"; } }
        public NodeMap NodeList { get; } = new NodeMap();
        public DeviceList Devices { get; }
        public bool IsOpen { get; private set; }

        public void Open() { IsOpen = true; }
        public void Close() { IsOpen = false; }
    }

    public class DeviceList : Dictionary<string, Device>
    {
        private readonly Interface parent;

        internal DeviceList(Interface parent) { this.parent = parent; }

        /// The camera is there while the image folder holds images.
        public void Refresh(ulong timeout)
        {
            // In this stub the camera comes and goes with the image folder's contents, and an open
            // camera keeps it listed. The SDK instead lists the cameras actually found on the
            // interface.
            if (Device.ImageFiles().Length == 0) { if (Values.All(d => !d.IsOpen)) Clear(); }
            else if (Count == 0) Add(parent.TLType + "_Camera", new Device(parent));
        }
    }

    public class Device : DeviceEventControl
    {
        private readonly List<byte[]> frames = new List<byte[]>();
        private readonly object sync = new object();
        private DateTime nextFrameTime;
        private int pendingTriggers, nextFrame;
        private bool acquiring;
        private Thread worker;

        internal Device(Interface parent)
        {
            Parent = parent;
            TLType = parent.TLType;
            Model = "StandIn-" + TLType;
            SerialNumber = TLType + "-0001";
            DataStreams = new DataStreamList(this);
            string format = Environment.GetEnvironmentVariable("BGAPI2_" + TLType + "_PIXELFORMAT") ?? (TLType == "GEV" ? "BayerRG8" : "RGB8");
            NodeMap r = RemoteNodeList;
            r.Enumeration("PixelFormat", format, "Mono8", "Mono12", "BayerRG8", "RGB8", "BGR8");
            r.Integer("Width", 0, writeable: false);
            r.Integer("Height", 0, writeable: false);
            r.Enumeration("ExposureAuto", "Off", "Off", "Continuous");
            r.Float("ExposureTime", 16000, 20, 1000000);
            r.Float("ExposureAutoMaxValue", 64000, 20, 1000000);
            r.Enumeration("GainAuto", "Off", "Off", "Continuous");
            r.Float("Gain", 1, 1, 24);
            r.Float("GainAutoMaxValue", 24, 1, 24);
            r.Boolean("AcquisitionFrameRateEnable", true);
            r.Float("AcquisitionFrameRate", 20, 1, 60);
            r.Enumeration("TriggerMode", "Off", "Off", "On");
            r.Enumeration("TriggerSource", "All", "All", "Software", "Action1");
            r.Boolean("LUTEnable", false);
            r.Float("Gamma", 1, 0.1, 4);
            r.Command("AcquisitionStart", () => { lock (sync) { acquiring = true; nextFrameTime = DateTime.UtcNow; } });
            r.Command("AcquisitionStop", () => { lock (sync) acquiring = false; });
            if (TLType == "U3V")
            {
                r.Command("TriggerSoftware", Trigger);
                return;
            }
            // Only the colour GigE camera balances white.
            r.Enumeration("BalanceWhiteAuto", "Off", "Off", "Once", "Continuous");
            r.Integer("ActionDeviceKey", 0);
            r.Integer("ActionGroupKey", 0);
            r.Integer("ActionGroupMask", 0);
            NodeList.Integer("GevDeviceIPAddress", 0x7F000002); // 127.0.0.2
            NodeList.Integer("GevDeviceSubnetMask", 0xFF000000);
        }

        public string Model { get; }
        public string SerialNumber { get; }
        public string TLType { get; }
        public Interface Parent { get; }
        public NodeMap NodeList { get; } = new NodeMap();
        public NodeMap RemoteNodeList { get; } = new NodeMap();
        public DataStreamList DataStreams { get; }
        public bool IsOpen { get; private set; }

        internal static string Folder
        {
            get { return Environment.GetEnvironmentVariable("BGAPI2_CAMERA_DIR") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "camera"); }
        }

        internal static string[] ImageFiles()
        {
            string[] extensions = { ".png", ".bmp", ".jpg", ".jpeg", ".tif", ".tiff" };
            if (!Directory.Exists(Folder)) return new string[0];
            return Directory.GetFiles(Folder).Where(f => extensions.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        internal int Width { get { return (int)(long)RemoteNodeList["Width"].Value; } }
        internal int Height { get { return (int)(long)RemoteNodeList["Height"].Value; } }

        /// Loads the images as RGB frames of the first image's size and starts playback.
        public void Open()
        {
            frames.Clear();
            foreach (string file in ImageFiles())
            {
                using (var image = new Bitmap(file))
                {
                    if (frames.Count == 0)
                    {
                        RemoteNodeList["Width"].Set((long)image.Width);
                        RemoteNodeList["Height"].Set((long)image.Height);
                    }
                    frames.Add(ToRgb(image, Width, Height));
                }
            }
            if (frames.Count == 0) throw new Exceptions.IException("no images in " + Folder, "Device.Open");
            IsOpen = true;
            worker = new Thread(Run) { IsBackground = true, Name = "stand-in camera " + TLType };
            worker.Start();
        }

        public void Close()
        {
            lock (sync) { IsOpen = false; acquiring = false; }
        }

        /// One frame in trigger mode.
        internal void Trigger()
        {
            lock (sync) if ((string)RemoteNodeList["TriggerMode"].Value == "On") pendingTriggers++;
        }

        private void Run()
        {
            DateTime nextFolderCheck = DateTime.UtcNow;
            while (IsOpen)
            {
                if (DateTime.UtcNow >= nextFolderCheck)
                {
                    nextFolderCheck = DateTime.UtcNow.AddMilliseconds(100);
                    // Deleting the image folder acts as unplugging here: the camera closes itself
                    // and raises a device-removed event. The SDK raises that event only when real
                    // hardware goes away.
                    if (!Directory.Exists(Folder))
                    {
                        Close();
                        Parent.RaisePnP(new PnPEventArgs { PnPType = PnPType.DEVICEREMOVED, SerialNumber = SerialNumber });
                        return;
                    }
                }
                bool deliver = false;
                lock (sync)
                {
                    DataStream stream = DataStreams.Values.FirstOrDefault();
                    if (acquiring && stream != null && stream.IsGrabbing)
                    {
                        if ((string)RemoteNodeList["TriggerMode"].Value == "On")
                        {
                            deliver = pendingTriggers > 0;
                            if (deliver) pendingTriggers--;
                        }
                        else if (DateTime.UtcNow >= nextFrameTime)
                        {
                            double fps = (bool)RemoteNodeList["AcquisitionFrameRateEnable"].Value ? (double)RemoteNodeList["AcquisitionFrameRate"].Value : 60;
                            nextFrameTime = DateTime.UtcNow.AddSeconds(1 / fps);
                            deliver = true;
                        }
                    }
                    else pendingTriggers = 0;
                }
                if (deliver)
                {
                    DataStreams.Values.First().Deliver(Convert(frames[nextFrame]));
                    nextFrame = (nextFrame + 1) % frames.Count;
                }
                Thread.Sleep(1);
            }
        }

        /// An RGB frame in the camera's current pixel format.
        private byte[] Convert(byte[] rgb)
        {
            string format = (string)RemoteNodeList["PixelFormat"].Value;
            int pixels = Width * Height;
            if (format == "RGB8") return rgb;
            byte[] data = new byte[format == "BGR8" ? pixels * 3 : format == "Mono12" ? pixels * 2 : pixels];
            for (int i = 0; i < pixels; i++)
            {
                int r = rgb[i * 3], g = rgb[i * 3 + 1], b = rgb[i * 3 + 2];
                int grey = (r * 299 + g * 587 + b * 114) / 1000;
                switch (format)
                {
                    case "BGR8": data[i * 3] = (byte)b; data[i * 3 + 1] = (byte)g; data[i * 3 + 2] = (byte)r; break;
                    case "Mono12": data[i * 2] = (byte)(grey << 4); data[i * 2 + 1] = (byte)(grey >> 4); break;
                    case "BayerRG8":
                        int x = i % Width, y = i / Width;
                        data[i] = (byte)(y % 2 == 0 ? (x % 2 == 0 ? r : g) : (x % 2 == 0 ? g : b));
                        break;
                    default: data[i] = (byte)grey; break;
                }
            }
            return data;
        }

        private static byte[] ToRgb(Bitmap image, int width, int height)
        {
            using (var frame = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(frame)) g.DrawImage(image, 0, 0, width, height);
                BitmapData data = frame.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, frame.PixelFormat);
                byte[] rgb = new byte[width * height * 3];
                for (int y = 0; y < height; y++) Marshal.Copy(data.Scan0 + y * data.Stride, rgb, y * width * 3, width * 3);
                frame.UnlockBits(data);
                for (int i = 0; i < rgb.Length; i += 3) { byte blue = rgb[i]; rgb[i] = rgb[i + 2]; rgb[i + 2] = blue; }
                return rgb;
            }
        }
    }

    public class DataStreamList : Dictionary<string, DataStream>
    {
        private readonly Device parent;

        internal DataStreamList(Device parent) { this.parent = parent; }

        public void Refresh() { if (Count == 0) Add("Stream0", new DataStream(parent)); }
    }

    public class DataStream : DataStreamEventControl
    {
        private readonly Node good, lost;

        internal DataStream(Device device)
        {
            Device = device;
            BufferList = new BufferList(this);
            bool gev = TLType == "GEV";
            good = NodeList.Integer(gev ? "DataBlockComplete" : "GoodFrames", 0, 0, long.MaxValue, false);
            NodeList.Integer(gev ? "DataBlockInComplete" : "CorruptedFrames", 0, 0, long.MaxValue, false); // frames are never corrupted here
            lost = NodeList.Integer(gev ? "DataBlockMissing" : "LostFrames", 0, 0, long.MaxValue, false);
        }

        internal Device Device { get; }
        public string TLType { get { return Device.TLType; } }
        public NodeMap NodeList { get; } = new NodeMap();
        public BufferList BufferList { get; }
        public bool IsOpen { get; private set; }
        public bool IsGrabbing { get; private set; }

        public void Open() { IsOpen = true; }
        public void Close() { IsOpen = false; IsGrabbing = false; }
        public void StartAcquisition() { IsGrabbing = true; }
        public void AbortAcquisition() { IsGrabbing = false; }

        /// Fills a buffer from the input queue and hands it to the new-buffer handler; with no
        /// queued buffer the frame is lost.
        internal void Deliver(byte[] frame)
        {
            Buffer buffer = BufferList.Dequeue();
            if (buffer == null)
            {
                BufferList.UnderrunCount++;
                lost.Set((long)lost.Value + 1);
                return;
            }
            Marshal.Copy(frame, 0, buffer.MemPtr, (int)Math.Min((ulong)frame.Length, buffer.MemSize));
            BufferList.DeliveredCount++;
            good.Set((long)good.Value + 1);
            BufferList.AwaitDeliveryCount++;
            RaiseNewBuffer(buffer);
            BufferList.AwaitDeliveryCount--;
        }
    }

    public class BufferList : Dictionary<string, Buffer>
    {
        private readonly DataStream parent;
        private readonly Queue<Buffer> inputQueue = new Queue<Buffer>();

        internal BufferList(DataStream parent) { this.parent = parent; }

        public ulong DeliveredCount { get; internal set; }
        public ulong UnderrunCount { get; internal set; }
        public ulong AwaitDeliveryCount { get; internal set; }

        /// Announces a buffer, big enough for a frame of any pixel format.
        public void Add(Buffer buffer)
        {
            buffer.Allocate(parent, (ulong)(parent.Device.Width * parent.Device.Height * 3));
            Add(buffer.Id, buffer);
        }

        public void FlushAllToInputQueue()
        {
            lock (inputQueue) foreach (Buffer buffer in Values) inputQueue.Enqueue(buffer);
        }

        public void DiscardAllBuffers() { lock (inputQueue) inputQueue.Clear(); }

        public void RemoveAll()
        {
            DiscardAllBuffers();
            foreach (Buffer buffer in Values) buffer.Free();
            Clear();
        }

        internal void Enqueue(Buffer buffer) { lock (inputQueue) if (ContainsKey(buffer.Id)) inputQueue.Enqueue(buffer); }

        internal Buffer Dequeue() { lock (inputQueue) return inputQueue.Count == 0 ? null : inputQueue.Dequeue(); }
    }

    public class Buffer
    {
        private static int counter;

        public Buffer() { Id = "Buffer" + Interlocked.Increment(ref counter); }

        public string Id { get; }
        public IntPtr MemPtr { get; private set; }
        public ulong MemSize { get; private set; }
        public DataStream Parent { get; private set; }
        /// <summary>
        /// This is always false in this stub, so every delivered buffer looks complete. The SDK
        /// reports true for a buffer whose transfer arrived incomplete.
        /// </summary>
        public bool IsIncomplete { get { return false; } }

        public void QueueBuffer() { Parent.BufferList.Enqueue(this); }

        internal void Allocate(DataStream parent, ulong size)
        {
            Parent = parent;
            MemPtr = Marshal.AllocHGlobal((IntPtr)(long)size);
            MemSize = size;
        }

        internal void Free()
        {
            Marshal.FreeHGlobal(MemPtr);
            MemPtr = IntPtr.Zero;
        }
    }

    public class Image
    {
        private readonly bool owned;

        internal Image(int width, int height, string pixelFormat, IntPtr buffer, bool owned)
        {
            Width = width;
            Height = height;
            PixelFormat = pixelFormat;
            Buffer = buffer;
            this.owned = owned;
        }

        internal int Width { get; }
        internal int Height { get; }
        internal string PixelFormat { get; }
        public IntPtr Buffer { get; private set; }

        public void Release()
        {
            if (owned && Buffer != IntPtr.Zero) Marshal.FreeHGlobal(Buffer);
            Buffer = IntPtr.Zero;
        }
    }

    public class ImageProcessor
    {
        /// <summary>
        /// The DemosaicingMethod node is only stored: CreateTransformedImage ignores it and always
        /// uses its fixed 2x2-cell scheme. The SDK's processor follows the chosen method.
        /// </summary>
        public ImageProcessor() { NodeList.Text("DemosaicingMethod", "Bilinear"); }

        public NodeMap NodeList { get; } = new NodeMap();

        public string GetVersion() { return "stand-in 1.0"; }

        /// An image over the given memory, which it does not copy.
        public Image CreateImage(uint width, uint height, string pixelFormat, IntPtr buffer, ulong bufferSize)
        {
            return new Image((int)width, (int)height, pixelFormat, buffer, false);
        }

        /// Demosaics a Bayer RG 8-bit image into a new BGR8 image: each 2x2 cell gives its red,
        /// blue and mean green to all four of its pixels.
        public Image CreateTransformedImage(Image source, string pixelFormat)
        {
            // Any pair other than BayerRG8 to BGR8 throws in this stub, whereas the SDK's image
            // processor converts among many more pixel formats.
            if (source.PixelFormat != "BayerRG8" || pixelFormat != "BGR8")
                throw new Exceptions.IException("cannot transform " + source.PixelFormat + " to " + pixelFormat, "ImageProcessor.CreateTransformedImage");
            int w = source.Width, h = source.Height;
            byte[] bayer = new byte[w * h], bgr = new byte[w * h * 3];
            Marshal.Copy(source.Buffer, bayer, 0, bayer.Length);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int cx = Math.Min(x & ~1, w - 2), cy = Math.Min(y & ~1, h - 2), top = cy * w + cx, i = (y * w + x) * 3;
                    bgr[i] = bayer[top + w + 1];
                    bgr[i + 1] = (byte)((bayer[top + 1] + bayer[top + w]) / 2);
                    bgr[i + 2] = bayer[top];
                }
            }
            IntPtr memory = Marshal.AllocHGlobal(bgr.Length);
            Marshal.Copy(bgr, 0, memory, bgr.Length);
            return new Image(w, h, pixelFormat, memory, true);
        }

        public void Dispose(bool disposing) { }
    }

    /// The SDK's trace output; the stand-in keeps the settings and writes nothing.
    public class Trace
    {
        public static Trace Instance { get; } = new Trace();

        internal Dictionary<string, object> Settings { get; } = new Dictionary<string, object>();

        public void ActivateOutputToFile(bool on, string fileName) { Settings["OutputToFile"] = on; Settings["FileName"] = fileName; }
        public void ActivateOutputToDebugger(bool on) { Settings["OutputToDebugger"] = on; }
        public void ActivateMaskError(bool on) { Settings["MaskError"] = on; }
        public void ActivateMaskWarning(bool on) { Settings["MaskWarning"] = on; }
        public void ActivateMaskInformation(bool on) { Settings["MaskInformation"] = on; }
        public void ActivateOutputOptionPrefix(bool on) { Settings["OutputOptionPrefix"] = on; }
        public void ActivateOutputOptionTimestamp(bool on) { Settings["OutputOptionTimestamp"] = on; }
        public void ActivateOutputOptionTimestampDiff(bool on) { Settings["OutputOptionTimestampDiff"] = on; }
        public void Enable(bool on) { Settings["Enable"] = on; }
    }
}
