// Stand-in for the camera SDK of 004 (namespace TIS.Imaging), not the real SDK. Its one device
// plays back the image files of a folder, cycling, as RGB32 frames: the folder is named by the
// environment variable TIS_CAMERA_DIR (default: camera/ beside the program).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;

namespace TIS.Imaging
{
    public enum EventExecutionMode { Invoke, AsyncInvoke, MultiThreaded }

    public enum FrameQueuedResult { ReQueue, SkipReQueue }

    public static class MediaSubtypes
    {
        public static readonly Guid RGB32 = new Guid("e436eb7e-524f-11ce-9f53-0020af0ba770");
    }

    public class ICException : Exception
    {
        public ICException(string message) : base(message) { }
    }

    /// An overlay drawn over the live display; the stand-in draws none.
    public class OverlayBitmap { }

    public interface IFrameQueueBuffer
    {
        /// A Bitmap over the buffer's memory, not a copy.
        Bitmap CreateBitmapWrap();
    }

    /// A frame queue of n buffers. Each frame fills a free buffer and goes to the callback;
    /// ReQueue frees the buffer again, SkipReQueue keeps it out until the program hands it back
    /// with QueueBuffer (or the next LiveStart).
    public class FrameQueueSink
    {
        private readonly Func<IFrameQueueBuffer, FrameQueuedResult> callback;
        private readonly int count;
        private FrameBuffer[] buffers = new FrameBuffer[0];

        public FrameQueueSink(Func<IFrameQueueBuffer, FrameQueuedResult> callback, Guid mediaSubtype, int count)
        {
            if (mediaSubtype != MediaSubtypes.RGB32) throw new ICException("only RGB32 frames are served");
            this.callback = callback;
            this.count = count;
        }

        internal void Reset(int width, int height)
        {
            if (buffers.Length == 0 || buffers[0].Width != width || buffers[0].Height != height)
                buffers = Enumerable.Range(0, count).Select(i => new FrameBuffer(width, height)).ToArray();
            foreach (FrameBuffer buffer in buffers) buffer.Free = true;
        }

        public void QueueBuffer(IFrameQueueBuffer buffer) { ((FrameBuffer)buffer).Free = true; }

        /// Drops the frame when no buffer is free.
        internal void Deliver(byte[] bgra)
        {
            FrameBuffer buffer = buffers.FirstOrDefault(b => b.Free);
            if (buffer == null) return;
            buffer.Free = false;
            Marshal.Copy(bgra, 0, buffer.Memory, bgra.Length);
            if (callback(buffer) == FrameQueuedResult.ReQueue) buffer.Free = true;
        }

        private class FrameBuffer : IFrameQueueBuffer
        {
            public FrameBuffer(int width, int height)
            {
                Width = width;
                Height = height;
                Memory = Marshal.AllocHGlobal(width * height * 4);
            }

            public int Width { get; }
            public int Height { get; }
            public IntPtr Memory { get; }
            public volatile bool Free;

            public Bitmap CreateBitmapWrap() { return new Bitmap(Width, Height, Width * 4, PixelFormat.Format32bppRgb, Memory); }
        }
    }

    public class ICImagingControl : UserControl, ISupportInitialize
    {
        private const string DeviceName = "StandIn Camera";
        private Thread live;
        private volatile bool running;
        private readonly object shownLock = new object();
        private Bitmap shown;

        public EventExecutionMode DeviceListChangedExecutionMode { get; set; }
        public EventExecutionMode DeviceLostExecutionMode { get; set; }
        public EventExecutionMode ImageAvailableExecutionMode { get; set; }
        public Point LiveDisplayPosition { get; set; }
        public bool ScrollbarsEnabled { get; set; }
        public bool LiveDisplayDefault { get; set; }
        public bool LiveCaptureLastImage { get; set; }
        /// <summary>
        /// LiveDisplay, the zoom factor and the other display settings are only stored here; the
        /// real control shows the live video itself when LiveDisplay is true, while this stub draws
        /// a frame only when DisplayImageBuffer is called.
        /// </summary>
        public bool LiveDisplay { get; set; }
        public float LiveDisplayZoomFactor { get; set; } = 1;
        public FrameQueueSink Sink { get; set; }
        public bool DeviceValid { get; private set; }
        /// The device's one setting, frames a second.
        internal decimal FrameRate { get; set; } = 10;

        internal static string Folder
        {
            get { return Environment.GetEnvironmentVariable("TIS_CAMERA_DIR") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "camera"); }
        }

        public void BeginInit() { }
        public void EndInit() { }

        /// Loads the state file when it names the device, else picks the stand-in device; then
        /// saves the state to the file.
        public void LoadShowSaveDeviceState(string fileName)
        {
            try
            {
                XElement state = XElement.Load(fileName);
                if ((string)state.Attribute("name") == DeviceName)
                {
                    FrameRate = (decimal?)state.Attribute("framerate") ?? FrameRate;
                }
            }
            catch (Exception e) when (e is IOException || e is System.Xml.XmlException || e is FormatException) { }
            // No dialog appears here: the real LoadShowSaveDeviceState shows the device selection
            // dialog when the file cannot be loaded, while this stub takes its one device as long
            // as the folder holds images.
            if (ImageFiles().Length == 0) throw new ICException("no device: no images in " + Folder);
            DeviceValid = true;
            SaveDeviceStateToFile(fileName);
        }

        public void SaveDeviceStateToFile(string fileName)
        {
            if (!DeviceValid) throw new ICException("no device");
            new XElement("device", new XAttribute("name", DeviceName), new XAttribute("framerate", FrameRate)).Save(fileName);
        }

        /// A modal dialog over the device's frame rate.
        public void ShowPropertyDialog()
        {
            if (!DeviceValid) throw new ICException("no device");
            using (var dialog = new Form { Text = DeviceName + " Properties", Size = new Size(300, 140), FormBorderStyle = FormBorderStyle.FixedDialog })
            {
                var label = new Label { Text = "Frame rate (fps)", Location = new Point(10, 14), AutoSize = true };
                var rate = new NumericUpDown { Name = "FrameRate", Minimum = 1, Maximum = 60, Value = FrameRate, Location = new Point(140, 10) };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(140, 50) };
                dialog.Controls.AddRange(new Control[] { label, rate, ok });
                dialog.AcceptButton = ok;
                if (dialog.ShowDialog(this) == DialogResult.OK) FrameRate = rate.Value;
            }
        }

        public void LiveStart()
        {
            if (!DeviceValid) throw new ICException("no device");
            LiveStop();
            string[] files = ImageFiles();
            if (files.Length == 0) throw new ICException("no images in " + Folder);
            Size size;
            using (var first = new Bitmap(files[0])) size = first.Size;
            var frames = files.Select(f => ToBgra(f, size)).ToList();
            Sink?.Reset(size.Width, size.Height);
            running = true;
            live = new Thread(() =>
            {
                for (int i = 0; running; i++)
                {
                    Sink?.Deliver(frames[i % frames.Count]);
                    Thread.Sleep((int)(1000 / FrameRate));
                }
            }) { IsBackground = true, Name = "stand-in live" };
            live.Start();
        }

        public void LiveStop()
        {
            running = false;
            if (live != null && live != Thread.CurrentThread) live.Join();
            live = null;
        }

        /// Shows a copy of the frame in the control.
        public void DisplayImageBuffer(IFrameQueueBuffer buffer)
        {
            Bitmap copy;
            using (Bitmap wrap = buffer.CreateBitmapWrap()) copy = new Bitmap(wrap);
            lock (shownLock)
            {
                shown?.Dispose();
                shown = copy;
            }
            if (IsHandleCreated) BeginInvoke(new Action(Invalidate));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            lock (shownLock) if (shown != null) e.Graphics.DrawImage(shown, new Rectangle(LiveDisplayPosition, ClientSize));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) LiveStop();
            base.Dispose(disposing);
        }

        private static string[] ImageFiles()
        {
            string[] extensions = { ".png", ".bmp", ".jpg", ".jpeg", ".tif", ".tiff" };
            if (!Directory.Exists(Folder)) return new string[0];
            return Directory.GetFiles(Folder).Where(f => extensions.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        /// The frame at the given size as RGB32 bytes (B, G, R, unused), tightly packed.
        private static byte[] ToBgra(string file, Size size)
        {
            using (var image = new Bitmap(file))
            using (var frame = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppRgb))
            {
                using (Graphics g = Graphics.FromImage(frame)) g.DrawImage(image, 0, 0, size.Width, size.Height);
                BitmapData data = frame.LockBits(new Rectangle(0, 0, frame.Width, frame.Height), ImageLockMode.ReadOnly, frame.PixelFormat);
                byte[] bgra = new byte[frame.Width * frame.Height * 4];
                Marshal.Copy(data.Scan0, bgra, 0, bgra.Length);
                frame.UnlockBits(data);
                return bgra;
            }
        }
    }
}
