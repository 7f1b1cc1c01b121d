using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace bgapi2_capture_cs
{
    public partial class Form1 : Form
    {
        // Import as static externs to increase time performance
        [DllImport("kernel32.dll", EntryPoint = "RtlCopyMemory")]
        static extern void CopyMemory(IntPtr dst, IntPtr src, UInt32 size);
        [DllImport("kernel32.dll", EntryPoint = "RtlCopyMemory")]
        static extern void CopyMemory(Byte[] dst, IntPtr src, UInt32 size);
        /// <summary>
        /// Fills a raw tick count; predictbuf reads it just before and just after Predict and turns
        /// the difference into milliseconds with the frequency below.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool QueryPerformanceCounter(ref ulong lpPerformanceCount);
        /// <summary>
        /// Called once in Form1_Load to fill timefrequencyCounter, the ticks-per-second divisor
        /// used when the prediction time is converted to milliseconds.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(ref ulong lpFrequency);

        /// <summary>
        /// Full paths of the model files in the same order as the comboBox_modelpath items, so
        /// button_modelload_Click maps the selected combo index straight to a path with ElementAt.
        /// </summary>
        private IEnumerable<string> filepaths; // Variable of DravaTor AI Path
        /// <summary>
        /// One entry per BGAPI2 system in the key order of systemList; list_cam stores this index
        /// as element 3, and systemnumber_gige reuses it for the opened GigE camera.
        /// </summary>
        private BGAPI2.System[] mSystem; // Variable of BGAPI2 System Pointer
        /// <summary>
        /// Jagged array indexed first by system and then by interface in that system's key order;
        /// the inner array for a system with no interfaces stays null.
        /// </summary>
        private BGAPI2.Interface[][] mInterface; // Variable of BGAPI2 Interface Pointer

        // Variables of DravaTor
        private Dravator.Predictor predict = new Dravator.Predictor();
        /// <summary>
        /// Filled by GetModelInfo when a model loads; predictbuf branches on its ModelType to
        /// decide how results are formatted and how a frame is matched against target.
        /// </summary>
        private Dravator.Predictor.AisvModelInfo modelInfo = new Dravator.Predictor.AisvModelInfo();
        /// <summary>
        /// Replaced on every predictbuf call by the return value of Predict, then read by
        /// VisualizeResult and by the result formatting for that same frame.
        /// </summary>
        private Dravator.Predictor.AisvPredictInfo predictInfo = new Dravator.Predictor.AisvPredictInfo();

        /// <summary>
        /// Category name to its current threshold; the threshold spin box writes into it and the
        /// category combo reads from it to refill the spin box when the selection changes.
        /// </summary>
        private Dictionary<string, float> classlist = new Dictionary<string, float>();
        /// <summary>
        /// Category index to name, keyed 0 to n-1 in the model's category order, so
        /// ResultBox_DrawSubItem can walk it by index alongside categoryfontlist.
        /// </summary>
        private Dictionary<int, string> categorylist = new Dictionary<int, string>();
        /// <summary>
        /// Category index to the model's color for that category, with the same keys as
        /// categorylist; result lines naming the category are drawn in this color.
        /// </summary>
        private Dictionary<int, Color> categoryfontlist = new Dictionary<int, Color>();
        /// <summary>
        /// Category name whose appearance in a prediction adds the frame to the history; it starts
        /// empty and is set from the category combo.
        /// </summary>
        private string target = "";

        // Variables of BGAPI2 classes
        private BGAPI2.ImageProcessor imgProcessor = null; // Variable of BGAPI2 Image Processor Pointer
        private BGAPI2.SystemList systemList = null; // Variable of BGAPI2 System List Pointer
        private BGAPI2.InterfaceList interfaceList = null; // Variable of BGAPI2 Interface List Pointer
        private BGAPI2.DeviceList deviceList = null; // Variable of BGAPI2 Device List Pointer
        /// <summary>
        /// Last device touched: Form1_Load leaves it on the final enumerated device, and
        /// button_open_Click reassigns it to the device chosen in the combo box before opening.
        /// </summary>
        private BGAPI2.Device mDevice = null; // Variable of BGAPI2 Device Pointer
        private BGAPI2.DataStreamList datastreamList = null; // Variable of BGAPI2 DataStream List Pointer
        /// <summary>
        /// When a device reports several streams, create_Buffers opens each in turn and this keeps
        /// the last one, which is the stream that receives buffers and events.
        /// </summary>
        private BGAPI2.DataStream mDataStream = null; // Variable of BGAPI2 DataStream Pointer
        /// <summary>
        /// BufferList of mDataStream; timer_framerate reads its DeliveredCount for the fps label,
        /// and the close paths poll AwaitDeliveryCount before anything is released.
        /// </summary>
        private BGAPI2.BufferList bufferList = null; // Variable of BGAPI2 Buffer List
        /// <summary>
        /// One BGAPI2 Image per buffer wrapping that buffer's memory; create_currentbitmap creates
        /// them only for Bayer formats, so copybuf can transform the raw frame into BGR8.
        /// </summary>
        private BGAPI2.Image[] mImage = null; // Variable of BGAPI2 Transformed Image Array
        /// <summary>
        /// Buffer Id to index in mImage, so copybuf can find the Image that wraps the exact buffer
        /// it received from the event.
        /// </summary>
        private Dictionary<string, int> mImageKey = new Dictionary<string, int>();

        // Variables of DravaTor image classes
        Dravator.Predictor.AisvImage aisimage_source = new Dravator.Predictor.AisvImage();
        /// <summary>
        /// Holds the visualized prediction returned by VisualizeResult until it is converted into
        /// the predictimage bitmap.
        /// </summary>
        Dravator.Predictor.AisvImage aisimage_result = new Dravator.Predictor.AisvImage();

        /// <summary>
        /// Number of buffers created and queued for the data stream, and also the length of the
        /// mImage array.
        /// </summary>
        private int num_buffer = 30; // Number of buffers created
        /// <summary>
        /// Each entry is an ArrayList of device ID, model, serial number, system index and
        /// interface index; an entry's position equals the index of its comboBox_cam item.
        /// </summary>
        private ArrayList list_cam = new ArrayList(); // Array for GigE or USB3 Vision camera
        /// <summary>
        /// Set from the camera's Width and Height nodes in create_currentbitmap; the bitmap sizes,
        /// copy sizes and all display rectangles are derived from these two values.
        /// </summary>
        private int cam_width = 1; // Variable as the width of Camera image 
        private int cam_height = 1; // Variable as the height of Camera image
        private string cam_pixelformat = ""; // Variable of Camera supporting pixel format
        /// <summary>
        /// Camera timestamp ticks per second, set in change_Features; mDevice_DeviceEvent divides
        /// event timestamps by it to print seconds.
        /// </summary>
        private double cam_timestamptickfrequency = 0; // Variable of Camera Timestamp Tick Frequency
        /// <summary>
        /// Text of the last PnP event type; Form1_FormClosing compares it with DEVICEREMOVED to
        /// choose the shutdown path for a camera that has vanished.
        /// </summary>
        private string cam_PnPstatus = ""; // Variable of Camera PnP Status

        /// <summary>
        /// Written by copybuf while holding rwLock's write lock, and read by pictureBox_main_Paint
        /// and the save dialog while holding its read lock.
        /// </summary>
        private Bitmap currentimage = null; // Variable of Bitmap Dataset of Camera images
        /// <summary>
        /// Latest visualized prediction, replaced by predictbuf under predictLock and drawn by
        /// pictureBox_sub_Paint under the read side of that lock.
        /// </summary>
        private Bitmap predictimage = null; // Variable of Bitmap Dataset of Result images
        /// <summary>
        /// num_resultview bitmaps ordered oldest first; predictbuf shifts them left and appends
        /// predictimage when a run of frames matching target begins.
        /// </summary>
        private Bitmap[] resultsimage = null; // Variable of 3 Bitmap Dataset of past 3 IO result images
        /// <summary>
        /// Grayscale palette built in create_currentbitmap and assigned to currentimage after every
        /// Mono8 copy so the indexed bitmap is drawn in gray levels.
        /// </summary>
        private ColorPalette image_pal = null; // Variable of Palette for processing grayscale images 
        /// <summary>
        /// Bytes of one frame as laid out in the bitmap: width times height for Mono8, three times
        /// that for 24-bit formats; copybuf divides it by the height to get one row.
        /// </summary>
        private UInt32 image_datasize = 0; // Variable of total bytes needed for pixel storage

        /// <summary>
        /// Camera-sized rectangle used when flag_resize is off, so the image is drawn 1:1 and the
        /// panel's scroll bars move it.
        /// </summary>
        private Rectangle mainPicbox = new Rectangle(); // Main display for displaying original image
        /// <summary>
        /// Fitted rectangle that keeps the camera aspect ratio inside the current panel; recomputed
        /// on right click, form resize and splitter moves.
        /// </summary>
        private Rectangle mainPicbox_resized = new Rectangle(); // Main display for displaying resized image
        private Rectangle subPicbox = new Rectangle(); // Sub display for displaying original image
        private Rectangle subPicbox_resized = new Rectangle(); // Sub display for displaying resized image
        /// <summary>
        /// Frame j of the history is drawn at y = cam_height * j, so the three frames stack
        /// vertically in the result picture box.
        /// </summary>
        private Rectangle[] resultPicbox = null; // 3 Sub display for displaying original image result
        private Rectangle[] resultPicbox_resized = null; // 3 Sub display for displaying resized image result
        /// <summary>
        /// Number of history frames; the result picture box is this many camera heights tall and
        /// the fitted result layout divides the panel by it.
        /// </summary>
        private int num_resultview = 3;
        /// <summary>
        /// System index of the opened GigE camera, used to reach that system's action-command nodes
        /// in change_Features and button_sendtrigger_Click.
        /// </summary>
        private int systemnumber_gige = 0; // The system number for GigEVision interface

        /// <summary>
        /// DeliveredCount seen at the previous one-second tick; button_open_Click resets it to 0
        /// when capture starts on a new buffer list.
        /// </summary>
        private ulong counter_lastframe = 0; // The value of counter for last frame of BGAPI2 BufferList
        /// <summary>
        /// Raised after acquisition starts and cleared before it stops; copybuf, predictbuf and the
        /// three paint handlers check it before doing any work.
        /// </summary>
        private bool flag_capturing = false; // Flag of capturing images
        /// <summary>
        /// Raised by the 32 ms timer and cleared by the next frame's UI callback after it
        /// invalidates the picture boxes, which caps repaints near the timer rate.
        /// </summary>
        private bool flag_paintmain = false; // Flag of repainting main display
        /// <summary>
        /// True when images are fitted to their panels, false when they are shown at full size with
        /// scroll bars; create_currentbitmap starts each capture in fitted mode.
        /// </summary>
        private bool flag_resize = false; // Flag of resizing images
        /// <summary>
        /// Remembers whether the previous prediction already matched target, so a run of matching
        /// frames adds only its first frame to the history.
        /// </summary>
        private bool flag_detect = false; // Flag of detection condition satisfied or unsatisfied

        // Lock variables for thread protection
        private ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();
        /// <summary>
        /// predictLock guards predictimage between predictbuf and pictureBox_sub_Paint, while
        /// rwLock above guards currentimage between copybuf, the main paint and saving.
        /// </summary>
        private ReaderWriterLockSlim predictLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Guards resultsimage between predictbuf and pictureBox_result_Paint; predictbuf takes it
        /// only after releasing predictLock.
        /// </summary>
        private ReaderWriterLockSlim resultLock = new ReaderWriterLockSlim();

        // Variable of QPC frequency for global time measurement
        private ulong timefrequencyCounter = 0;


        /// <summary>
        /// Only builds the designer controls; systems, cameras and model files are enumerated later
        /// in Form1_Load.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
        }

        // Function graphic update main-thread-invoker
        private void closeforms()
        {
            // When called from a thread other than the UI thread, such as an event handler, the
            // close is posted to the UI thread instead of calling Close directly.
            if (this.InvokeRequired) { this.BeginInvoke(new Action(() => { closeforms(); })); }
            else { Close(); } // Close Form
        }

        // Function add log for logbox
        private void addlog(string str)
        {
            // addlog is called from BGAPI2 event handlers and thread-pool tasks as well as the UI;
            // those calls are re-posted to the UI thread, and posted calls run in posting order.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(() => { addlog(str); }));
            }
            else
            {
                LogBox.Items.Add(str);
                // Scrolls so the newest line stays visible; the very first line is already in view
                // and needs no scrolling.
                if (LogBox.Items.Count > 1)
                {
                    LogBox.EnsureVisible(LogBox.Items.Count - 1); // Adjust scroll bar to selected or indexed item
                }
            }
        }
        // Function add result for resultbox
        private void addresult(string str)
        {
            // predictbuf runs on a thread-pool task, so its result lines are re-posted here after
            // the ResultBox Clear it posted first, keeping one frame's lines together.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(() => { addresult(str); }));
            }
            else
            {
                ResultBox.Items.Add(str);
            }
        }

        // Function process subitem change the text color of resultbox
        private void ResultBox_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            // Owner drawing: the header lines for object detection, oriented object detection and
            // segmentation contain this text and are always drawn in black.
            if (e.SubItem.Text.Contains("Detected items:"))
            {
                TextRenderer.DrawText(e.Graphics, e.SubItem.Text, ResultBox.Font, e.Bounds.Location, Color.Black);
            }
            else
            {
                // Draws the line in the color of the first category, in model order, whose name
                // appears anywhere in the text; with categories dent and dent_large, a dent_large
                // line matches dent first. classlist is empty for anomaly and segmentation models,
                // so the loop does not run.
                for (int z = 0; z < classlist.Count; z++)
                {
                    if (e.SubItem.Text.Contains(categorylist[z]))
                    {
                        TextRenderer.DrawText(e.Graphics, e.SubItem.Text, ResultBox.Font, e.Bounds.Location, categoryfontlist[z]);
                        return;
                    }
                }
                // A line that names no category is drawn in black.
                TextRenderer.DrawText(e.Graphics, e.SubItem.Text, ResultBox.Font, e.Bounds.Location, Color.Black);
            }
        }

        // Function button save picture clicked
        private void button_save_Click(object sender, EventArgs e)
        {
            // Suggests a file name built from the current local time as train_ followed by the
            // date digits, a dash and the time digits; the user may change it.
            DateTime dt = System.DateTime.Now;
            // Set file name
            saveFileDialog.FileName = "train_" + dt.ToString("yyyyMMdd") + "-" + dt.ToString("HHmmss");
            // Set file type 
            saveFileDialog.Filter = "BMP形式|*.bmp|JPEG形式|*.jpeg|PNG形式|*.png|TIF形式|*.tif";
            // Default file type
            saveFileDialog.FilterIndex = 1;
            // Default file extension
            saveFileDialog.DefaultExt = "bmp";

            // Open file menu
            saveFileDialog.ShowDialog();
        }
        /// <summary>
        /// Runs after the user confirms a file name; the extension in that name, either typed or
        /// added from DefaultExt, selects the image format.
        /// </summary>
        private void saveFileDialog_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            String extension = System.IO.Path.GetExtension(saveFileDialog.FileName);
            // A timeout of -1 waits without limit, so saving blocks until any copybuf holding the
            // write lock has finished and never writes a half-copied frame.
            if (rwLock.TryEnterReadLock(-1))
            {
                try
                {
                    // Save file with defualt file type
                    switch (extension.ToUpper())
                    {
                        // Only .bmp, .jpeg, .png and .tif are handled; any other extension, such
                        // as .jpg or .tiff, matches no case and nothing is written.
                        case ".BMP":
                            currentimage.Save(saveFileDialog.FileName, ImageFormat.Bmp);
                            break;
                        case ".JPEG":
                            currentimage.Save(saveFileDialog.FileName, ImageFormat.Jpeg);
                            break;
                        case ".PNG":
                            currentimage.Save(saveFileDialog.FileName, ImageFormat.Png);
                            break;
                        case ".TIF":
                            currentimage.Save(saveFileDialog.FileName, ImageFormat.Tiff);
                            break;
                    }
                }
                finally
                {
                    if (rwLock.IsReadLockHeld)
                    {
                        rwLock.ExitReadLock();
                    }
                }
            }
        }

        // Function BGAPI2 BufferList receives every 1sec
        private void timer_framerate_Tick(object sender, EventArgs e)
        {
            // The timer runs only while capturing, since button_open_Click starts it; counts of
            // 1500 and then 1520 one tick apart show 20 frames per second.
            ulong framecounter = bufferList.DeliveredCount;
            ulong framerate = (framecounter - counter_lastframe); // Calculation received frames per second of BGAPI2 BufferList
            label_fps.Text = framerate.ToString();
            counter_lastframe = framecounter;
        }

        // Function display current bitmap every 32ms
        private void timer_displayrefresh_Tick(object sender, EventArgs e)
        {
            // Only marks that a repaint is due; the actual Invalidate happens in copybuf's UI
            // callback when the next frame arrives, so without frames nothing is repainted.
            if (currentimage != null && flag_capturing)
            {
                flag_paintmain = true; // Set the flag of repainting main display on
            }
        }

        // Function resize bitmap and picture box
        private void pictureBox_main_MouseClick(object sender, MouseEventArgs e)
        {
            // The designer wires both the main and sub picture boxes to this method, so a right
            // click on either toggles all three displays between fitted and full-size mode.
            if (currentimage != null)
            {
                if (e.Button == MouseButtons.Right)
                {
                    // Flag for resizing main display
                    if (!flag_resize)
                    {
                        flag_resize = true; // Set the flag of resized display on
                        splitContainer5.Panel1.AutoScroll = false; // Prohibit scroll bar
                        // xx is the width that fills the panel height at camera aspect, yy the
                        // height that fills the panel width; a 1920x1080 camera in an 800x600
                        // panel gives xx = 1066 and yy = 450.
                        int xx = (int)(splitContainer5.Panel1.Height * ((double)cam_width / cam_height));
                        int yy = (int)(splitContainer5.Panel1.Width * ((double)cam_height / cam_width));
                        // A panel larger than the camera in both directions shows the image
                        // unscaled; otherwise it fits to width when yy still fits (600 > 450 gives
                        // 800x450), or else fits to height.
                        if ((splitContainer5.Panel1.Width > cam_width) && (splitContainer5.Panel1.Height > cam_height))
                        {
                            mainPicbox_resized = new Rectangle(0, 0, cam_width, cam_height);
                        }
                        else if (splitContainer5.Panel1.Height > yy)
                        {
                            mainPicbox_resized =
                                new Rectangle(0, 0, splitContainer5.Panel1.Width, yy);
                        }
                        else
                        {
                            mainPicbox_resized =
                                new Rectangle(0, 0, xx, splitContainer5.Panel1.Height);
                        }

                        // Same fit for the sub display panel, which shows the prediction image
                        // next to the live one.
                        splitContainer5.Panel2.AutoScroll = false; // Prohibit scroll bar
                        xx = (int)(splitContainer5.Panel2.Height * ((double)cam_width / cam_height));
                        yy = (int)(splitContainer5.Panel2.Width * ((double)cam_height / cam_width));
                        if ((splitContainer5.Panel2.Width > cam_width) && (splitContainer5.Panel2.Height > cam_height))
                        {
                            subPicbox_resized = new Rectangle(0, 0, cam_width, cam_height);
                        }
                        else if (splitContainer5.Panel2.Height > yy)
                        {
                            subPicbox_resized =
                                new Rectangle(0, 0, splitContainer5.Panel2.Width, yy);
                        }
                        else
                        {
                            subPicbox_resized =
                                new Rectangle(0, 0, xx, splitContainer5.Panel2.Height);
                        }

                        splitContainer3.Panel2.AutoScroll = false; // Prohibit scroll bar
                        xx = (int)(splitContainer3.Panel2.Height * ((double)cam_width / cam_height));
                        yy = (int)(splitContainer3.Panel2.Width * ((double)cam_height / cam_width));
                        // The history panel must hold num_resultview stacked frames, so its height
                        // is compared with three image heights; in the fit-to-width case each
                        // frame is yy tall at y = yy * j.
                        if ((splitContainer3.Panel2.Width > cam_width) && (splitContainer3.Panel2.Height > cam_height * num_resultview))
                        {
                            for (int j = 0; j < resultsimage.Length; j++)
                            {
                                resultPicbox_resized[j] = new Rectangle(0, cam_height * j, cam_width, cam_height);
                            }
                        }
                        else if (splitContainer3.Panel2.Height > yy * num_resultview)
                        {
                            for (int j = 0; j < resultsimage.Length; j++)
                            {
                                resultPicbox_resized[j] = new Rectangle(0, yy * j, splitContainer3.Panel2.Width, yy);
                            }
                        }
                        else
                        {
                            // Fit-to-height case: each frame gets a third of the panel height and
                            // xx / num_resultview as width; a 500x600 panel with a 1920x1080
                            // camera gives 355x200 frames at y = 0, 200 and 400.
                            for (int j = 0; j < resultsimage.Length; j++)
                            {
                                resultPicbox_resized[j] =
                                    new Rectangle(0, splitContainer3.Panel2.Height / num_resultview * j, xx / num_resultview, splitContainer3.Panel2.Height / num_resultview);
                            }
                        }

                        label_resized.Text = "[Resize:On]";
                    }
                    else
                    {
                        // Back to full size: scroll bars are enabled because the picture boxes are
                        // camera-sized and larger than the panels.
                        flag_resize = false; // Set the flag of resized display off
                        // The scroll offset maps the click into camera pixels and centers it:
                        // clicking (400,225) in an 800x600 panel with a 1920x1080 camera gives
                        // 400*1920/800 - 400 = 560 and 225*1080/600 - 300 = 105.
                        splitContainer5.Panel1.AutoScroll = true; // Allow scroll bar
                        // Point the center of clicked region at the center of the picture box
                        splitContainer5.Panel1.AutoScrollPosition =
                            new Point(e.Location.X * cam_width / splitContainer5.Panel1.Width - splitContainer5.Panel1.Width / 2,
                            e.Location.Y * cam_height / splitContainer5.Panel1.Height - splitContainer5.Panel1.Height / 2);
                        splitContainer5.Panel2.AutoScroll = true; // Allow scroll bar
                        // Point the center of clicked region at the center of the picture box
                        splitContainer5.Panel2.AutoScrollPosition =
                            new Point(e.Location.X * cam_width / splitContainer5.Panel2.Width - splitContainer5.Panel2.Width / 2,
                            e.Location.Y * cam_height / splitContainer5.Panel2.Height - splitContainer5.Panel2.Height / 2);
                        // For the history panel the click's Y is scaled by three image heights,
                        // treating the panel as showing the whole stacked column.
                        splitContainer3.Panel2.AutoScroll = true; // Allow scroll bar
                        // Point the center of clicked region at the center of the picture box
                        splitContainer3.Panel2.AutoScrollPosition =
                            new Point(e.Location.X * cam_width / splitContainer3.Panel2.Width - splitContainer3.Panel2.Width / 2,
                            e.Location.Y * cam_height * num_resultview / splitContainer3.Panel2.Height - splitContainer3.Panel2.Height / 2);

                        label_resized.Text = "[Resize:Off]";
                    }
                }
            }
        }

        // Function resize the display when form size changing
        private void splitContainer1_Panel1_Resize(object sender, System.EventArgs e)
        {
            // Only fitted rectangles depend on the panel size; in full-size mode the scroll bars
            // absorb the change, so nothing is recomputed. The computation matches the right-click
            // branch.
            if (flag_resize)
            {
                int xx = (int)(splitContainer5.Panel1.Height * ((double)cam_width / cam_height));
                int yy = (int)(splitContainer5.Panel1.Width * ((double)cam_height / cam_width));
                if ((splitContainer5.Panel1.Width > cam_width) && (splitContainer5.Panel1.Height > cam_height))
                {
                    mainPicbox_resized = new Rectangle(0, 0, cam_width, cam_height);
                }
                else if (splitContainer5.Panel1.Height > yy)
                {
                    mainPicbox_resized =
                        new Rectangle(0, 0, splitContainer5.Panel1.Width, yy);
                }
                else
                {
                    mainPicbox_resized =
                        new Rectangle(0, 0, xx, splitContainer5.Panel1.Height);
                }

                xx = (int)(splitContainer5.Panel2.Height * ((double)cam_width / cam_height));
                yy = (int)(splitContainer5.Panel2.Width * ((double)cam_height / cam_width));
                if ((splitContainer5.Panel2.Width > cam_width) && (splitContainer5.Panel2.Height > cam_height))
                {
                    subPicbox_resized = new Rectangle(0, 0, cam_width, cam_height);
                }
                else if (splitContainer5.Panel2.Height > yy)
                {
                    subPicbox_resized =
                        new Rectangle(0, 0, splitContainer5.Panel2.Width, yy);
                }
                else
                {
                    subPicbox_resized =
                        new Rectangle(0, 0, xx, splitContainer5.Panel2.Height);
                }

                xx = (int)(splitContainer3.Panel2.Height * ((double)cam_width / cam_height));
                yy = (int)(splitContainer3.Panel2.Width * ((double)cam_height / cam_width));
                if ((splitContainer3.Panel2.Width > cam_width) && (splitContainer3.Panel2.Height > cam_height * num_resultview))
                {
                    for (int j = 0; j < resultsimage.Length; j++)
                    {
                        resultPicbox_resized[j] = new Rectangle(0, cam_height * j, cam_width, cam_height);
                    }
                }
                else if (splitContainer3.Panel2.Height > yy * num_resultview)
                {
                    for (int j = 0; j < resultsimage.Length; j++)
                    {
                        resultPicbox_resized[j] = new Rectangle(0, yy * j, splitContainer3.Panel2.Width, yy);
                    }
                }
                else
                {
                    for (int j = 0; j < resultsimage.Length; j++)
                    {
                        resultPicbox_resized[j] =
                            new Rectangle(0, splitContainer3.Panel2.Height / num_resultview * j, xx / num_resultview, splitContainer3.Panel2.Height / num_resultview);
                    }
                }
            }
        }

        // Function resize the display when splitter moved
        private void splitContainer3_SplitterMoved(object sender, SplitterEventArgs e)
        {
            // Wired to the splitter moves of both splitContainer3 and splitContainer5; repeats the
            // same fit computation for all three displays.
            if (flag_resize)
            {
                int xx = (int)(splitContainer5.Panel1.Height * ((double)cam_width / cam_height));
                int yy = (int)(splitContainer5.Panel1.Width * ((double)cam_height / cam_width));
                if ((splitContainer5.Panel1.Width > cam_width) && (splitContainer5.Panel1.Height > cam_height))
                {
                    mainPicbox_resized = new Rectangle(0, 0, cam_width, cam_height);
                }
                else if (splitContainer5.Panel1.Height > yy)
                {
                    mainPicbox_resized =
                        new Rectangle(0, 0, splitContainer5.Panel1.Width, yy);
                }
                else
                {
                    mainPicbox_resized =
                        new Rectangle(0, 0, xx, splitContainer5.Panel1.Height);
                }

                xx = (int)(splitContainer5.Panel2.Height * ((double)cam_width / cam_height));
                yy = (int)(splitContainer5.Panel2.Width * ((double)cam_height / cam_width));
                if ((splitContainer5.Panel2.Width > cam_width) && (splitContainer5.Panel2.Height > cam_height))
                {
                    subPicbox_resized = new Rectangle(0, 0, cam_width, cam_height);
                }
                else if (splitContainer5.Panel2.Height > yy)
                {
                    subPicbox_resized =
                        new Rectangle(0, 0, splitContainer5.Panel2.Width, yy);
                }
                else
                {
                    subPicbox_resized =
                        new Rectangle(0, 0, xx, splitContainer5.Panel2.Height);
                }

                xx = (int)(splitContainer3.Panel2.Height * ((double)cam_width / cam_height));
                yy = (int)(splitContainer3.Panel2.Width * ((double)cam_height / cam_width));
                if ((splitContainer3.Panel2.Width > cam_width) && (splitContainer3.Panel2.Height > cam_height * num_resultview))
                {
                    for (int j = 0; j < resultsimage.Length; j++)
                    {
                        resultPicbox_resized[j] = new Rectangle(0, cam_height * j, cam_width, cam_height);
                    }
                }
                else if (splitContainer3.Panel2.Height > yy * num_resultview)
                {
                    for (int j = 0; j < resultsimage.Length; j++)
                    {
                        resultPicbox_resized[j] = new Rectangle(0, yy * j, splitContainer3.Panel2.Width, yy);
                    }
                }
                else
                {
                    for (int j = 0; j < resultsimage.Length; j++)
                    {
                        resultPicbox_resized[j] =
                            new Rectangle(0, splitContainer3.Panel2.Height / num_resultview * j, xx / num_resultview, splitContainer3.Panel2.Height / num_resultview);
                    }
                }
            }
        }

        // Function display current bitmap on picture box
        private void pictureBox_main_Paint(object sender, PaintEventArgs e)
        {
            if (currentimage != null && flag_capturing)
            {
                // Nearest-neighbor interpolation keeps individual pixels sharp when the bitmap is
                // scaled into a fitted rectangle.
                e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                // Waits without limit for copybuf to release the write lock, so the paint never
                // draws a frame that is still being copied.
                if (rwLock.TryEnterReadLock(-1))
                {
                    try
                    {
                        if (!flag_resize)
                        {
                            // DrawImage scales the bitmap into the destination rectangle:
                            // camera-sized when not fitted, the fitted rectangle otherwise.
                            e.Graphics.DrawImage(currentimage, mainPicbox);
                        }
                        else
                        {
                            e.Graphics.DrawImage(currentimage, mainPicbox_resized);
                        }
                    }
                    finally
                    {
                        if (rwLock.IsReadLockHeld)
                        {
                            rwLock.ExitReadLock();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Draws the latest prediction in the sub display with the same scaling rules as the main
        /// display, but under predictLock.
        /// </summary>
        private void pictureBox_sub_Paint(object sender, PaintEventArgs e)
        {
            if (predictimage != null && flag_capturing)
            {
                e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                if (predictLock.TryEnterReadLock(-1))
                {
                    try
                    {
                        if (!flag_resize)
                        {
                            e.Graphics.DrawImage(predictimage, subPicbox);
                        }
                        else
                        {
                            e.Graphics.DrawImage(predictimage, subPicbox_resized);
                        }
                    }
                    finally
                    {
                        if (predictLock.IsReadLockHeld)
                        {
                            predictLock.ExitReadLock();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Draws each history frame into its own slot of the stacked column, reading resultsimage
        /// under resultLock.
        /// </summary>
        private void pictureBox_result_Paint(object sender, PaintEventArgs e)
        {
            if (resultsimage != null && flag_capturing)
            {
                e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                if (resultLock.TryEnterReadLock(-1))
                {
                    try
                    {
                        if (!flag_resize)
                        {
                            for (int j = 0; j < resultsimage.Length; j++)
                            {
                                e.Graphics.DrawImage(resultsimage[j], resultPicbox[j]);
                            }
                        }
                        else
                        {
                            for (int j = 0; j < resultsimage.Length; j++)
                            {
                                e.Graphics.DrawImage(resultsimage[j], resultPicbox_resized[j]);
                            }
                        }
                    }
                    finally
                    {
                        if (resultLock.IsReadLockHeld)
                        {
                            resultLock.ExitReadLock();
                        }
                    }
                }
            }
        }

        // Function setting trace file
        private void trace_logging()
        {
            // Turns on BGAPI2 tracing to the named file with errors, warnings and information,
            // each line carrying a prefix, a timestamp and the time since the previous line.
            addlog("TRACE:ON");
            // Set filename for logging
            BGAPI2.Trace.Instance.ActivateOutputToFile(true, "bgapi2_trace_my.log");
            // Disable logging to debugger for performance
            BGAPI2.Trace.Instance.ActivateOutputToDebugger(false);
            // Set type of messages in the log for performance
            BGAPI2.Trace.Instance.ActivateMaskError(true);
            BGAPI2.Trace.Instance.ActivateMaskWarning(true);
            BGAPI2.Trace.Instance.ActivateMaskInformation(true);
            BGAPI2.Trace.Instance.ActivateOutputOptionPrefix(true);
            BGAPI2.Trace.Instance.ActivateOutputOptionTimestamp(true);
            BGAPI2.Trace.Instance.ActivateOutputOptionTimestampDiff(true);
            // Enable BGAPI2 API logging 
            BGAPI2.Trace.Instance.Enable(true);
        }

        // Function process captured images to DravaTor
        private void predictbuf()
        {
            // Runs on copybuf's task thread while copybuf still holds rwLock's write lock, so
            // aisimage_source cannot change during the prediction.
            if (flag_capturing)
            {
                // Waits at most 1 ms; if pictureBox_sub_Paint is still reading predictimage, this
                // frame gets no prediction and the result list is left as it was.
                if (predictLock.TryEnterWriteLock(1))
                {
                    ulong start = 0;
                    ulong end = 0;
                    try
                    {
                        // Only Predict is timed; VisualizeResult and the bitmap conversion fall
                        // outside the start and end readings.
                        QueryPerformanceCounter(ref start);

                        // Predict runs on the converted frame; its result feeds both the
                        // visualization and the result formatting below.
                        predictInfo = predict.Predict(aisimage_source);
                        QueryPerformanceCounter(ref end);

                        aisimage_result = predict.VisualizeResult(aisimage_source, predictInfo, true);
                        // Keeps the previous prediction bitmap so it can be freed after the new
                        // one is in place and paints see only the new one.
                        Bitmap previousimage = predictimage;
                        predictimage = predict.ConvertImageToBitmap(aisimage_result);
                        // The previous prediction is released unless the history still holds it.
                        if (Array.IndexOf(resultsimage, previousimage) == -1) { previousimage?.Dispose(); }

                    }
                    finally
                    {
                        if (predictLock.IsWriteLockHeld)
                        {
                            predictLock.ExitWriteLock();
                        }
                    }
                    // Time convert ticks to millisecond 
                    ulong processingtime = (end - start) * 1000 / timefrequencyCounter;
                    // processingtime is the tick difference in whole milliseconds: 250000 ticks at
                    // 10000000 ticks per second gives 25 ms. The UI update is posted, and
                    // addresult's later posts land after the Clear.
                    this.BeginInvoke(new Action(() =>
                    {
                        // After capture stops the time label is no longer updated, but the result
                        // list is still cleared.
                        if (flag_capturing)
                        {
                            label_predicttime.Text = "Predict processing time: " + processingtime.ToString() + " ms";
                        }
                        ResultBox.Items.Clear();
                    }));
                    // Waits at most 1 ms; if pictureBox_result_Paint holds the read lock, this
                    // frame's result lines and history update are skipped while the list has
                    // already been cleared.
                    if (resultLock.TryEnterWriteLock(1))
                    {
                        try
                        {
                            // Function to lock, insert into buffer, and unlock

                            if (modelInfo.ModelType == Dravator.Predictor.ModelType.AnomalyDetection)
                            {
                                // The score is rounded to two places with midpoints away from
                                // zero, so 97.125 shows as 97.13.
                                addresult("[Anomaly] Result:" + predictInfo.anomalydetectionInfo.Name + " [" + Math.Round(predictInfo.anomalydetectionInfo.Score, 2, MidpointRounding.AwayFromZero) + "%]");
                                if (predictInfo.anomalydetectionInfo.Name == target)
                                {
                                    // Only the first matching frame of a run enters the history:
                                    // [a,b,c] becomes [b,c,new], dropping the oldest, and
                                    // flag_detect blocks further adds until a non-matching frame.
                                    if (!flag_detect)
                                    {
                                        for (int i = 0; i < resultsimage.Length; i++)
                                        {
                                            // Slots before the last take their right neighbor's
                                            // bitmap; the last slot takes the current
                                            // predictimage, so the newest match is drawn at the
                                            // bottom.
                                            if (i != num_resultview - 1) { resultsimage[i] = resultsimage[i + 1]; }
                                            else { resultsimage[i] = predictimage; }
                                        }
                                        flag_detect = true;
                                    }
                                }
                                else
                                {
                                    // A non-matching frame re-arms the history so the next match
                                    // is recorded.
                                    flag_detect = false;
                                }
                            }
                            else if (modelInfo.ModelType == Dravator.Predictor.ModelType.Classification)
                            {
                                // Same edge-triggered history rule as the anomaly branch, applied
                                // to the top classification name and its probability.
                                addresult("[Classification] Result:" + predictInfo.classificationInfo.Name + " [" + Math.Round(predictInfo.classificationInfo.Prob, 2, MidpointRounding.AwayFromZero) + "%]");
                                if (predictInfo.classificationInfo.Name == target)
                                {
                                    if (!flag_detect)
                                    {
                                        for (int i = 0; i < resultsimage.Length; i++)
                                        {
                                            if (i != num_resultview - 1) { resultsimage[i] = resultsimage[i + 1]; }
                                            else { resultsimage[i] = predictimage; }
                                        }
                                        flag_detect = true;
                                    }
                                }
                                else
                                {
                                    flag_detect = false;
                                }
                            }
                            else if (modelInfo.ModelType == Dravator.Predictor.ModelType.ObjectDetection)
                            {
                                // Object detection shows a header with the item count, then one
                                // line per item with probability, rounded top-left corner and
                                // size.
                                addresult("[ObjectDetection] Detected items:" + predictInfo.objectdetectionInfo.Size);
                                foreach (Dravator.Predictor.ObjectDetectionItem res in predictInfo.objectdetectionInfo.ResultList)
                                {
                                    // Math.Round without a digit count rounds coordinates to whole
                                    // pixels with banker's rounding, so 10.5 becomes 10 and 11.5
                                    // becomes 12.
                                    addresult("[" + res.Name + "] [Prob=" + Math.Round(res.Prob, 2, MidpointRounding.AwayFromZero) + "] [X=" + Math.Round(res.TopLeftX) + ",Y=" + Math.Round(res.TopLeftY) + "] [Width=" + Math.Round(res.Width) + ",Height=" + Math.Round(res.Height) + "]");
                                }
                                // The frame matches when any detected item carries the target
                                // name; Any returns false on an empty list, so a frame with no
                                // detections clears flag_detect.
                                if (predictInfo.objectdetectionInfo.ResultList.Any(res => res.Name == target))
                                {
                                    if (!flag_detect)
                                    {
                                        for (int i = 0; i < resultsimage.Length; i++)
                                        {
                                            if (i != num_resultview - 1) { resultsimage[i] = resultsimage[i + 1]; }
                                            else { resultsimage[i] = predictimage; }
                                        }
                                        flag_detect = true;
                                    }
                                }
                                else
                                {
                                    flag_detect = false;
                                }
                            }
                            else if (modelInfo.ModelType == Dravator.Predictor.ModelType.OrientedObjectDetection)
                            {
                                // Oriented boxes report their center, size and an unrounded angle
                                // instead of a top-left corner.
                                addresult("[OrientedObjectDetection] Detected items:" + predictInfo.orientedobjectdetectionInfo.Size);
                                foreach (Dravator.Predictor.OrientedObjectDetectionItem res in predictInfo.orientedobjectdetectionInfo.ResultList)
                                {
                                    addresult("[" + res.Name + "] [Prob=" + Math.Round(res.Prob, 2, MidpointRounding.AwayFromZero) + "] [CenterX=" + Math.Round(res.CenterX) + ",CenterY=" + Math.Round(res.CenterY) + "] [Width=" + Math.Round(res.Width) + ",Height=" + Math.Round(res.Height) + "] [Angle=" + res.Angle + "]");
                                }
                                if (predictInfo.orientedobjectdetectionInfo.ResultList.Any(res => res.Name == target))
                                {
                                    if (!flag_detect)
                                    {
                                        for (int i = 0; i < resultsimage.Length; i++)
                                        {
                                            if (i != num_resultview - 1) { resultsimage[i] = resultsimage[i + 1]; }
                                            else { resultsimage[i] = predictimage; }
                                        }
                                        flag_detect = true;
                                    }
                                }
                                else
                                {
                                    flag_detect = false;
                                }
                            }
                            else if (modelInfo.ModelType == Dravator.Predictor.ModelType.Segmentation)
                            {
                                // Segmentation lists each category in segmentationInfo with its
                                // threshold; the frame matches when any listed category's name
                                // equals target.
                                addresult("[Segmentation] Detected items:" + predictInfo.segmentationInfo.CategorySize);
                                foreach (Dravator.Predictor.AisvCategoryItem res in predictInfo.segmentationInfo.CategoryList)
                                {
                                    addresult("[" + res.Name + "] [Threshold=" + res.Threshold + "]");
                                }
                                if (predictInfo.segmentationInfo.CategoryList.Any(res => res.Name == target))
                                {
                                    if (!flag_detect)
                                    {
                                        for (int i = 0; i < resultsimage.Length; i++)
                                        {
                                            if (i != num_resultview - 1) { resultsimage[i] = resultsimage[i + 1]; }
                                            else { resultsimage[i] = predictimage; }
                                        }
                                        flag_detect = true;
                                    }
                                }
                                else
                                {
                                    flag_detect = false;
                                }
                            }
                        }
                        finally
                        {
                            if (resultLock.IsWriteLockHeld)
                            {
                                resultLock.ExitWriteLock();
                            }
                        }
                    }
                }
            }
        }

        // Function process captured images
        private void copybuf(BGAPI2.Buffer pData)
        {
            // Runs on its own thread-pool task per delivered buffer; once capture has stopped, the
            // buffer is neither copied nor queued again.
            if (flag_capturing)
            {
                // Lock the bitmap
                if (rwLock.TryEnterWriteLock(1))
                {
                    // rwLock was tried with a 1 ms timeout above; when another frame or a paint
                    // still holds it, this frame is dropped, though its buffer is still queued
                    // again at the end.
                    try
                    {
                        // lock bits of current image from buffer
                        BitmapData bmpData =
                        currentimage.LockBits(mainPicbox, ImageLockMode.ReadWrite, currentimage.PixelFormat);
                        // Bitmap rows are padded to a multiple of 4 bytes, so frames are copied row by row.
                        UInt32 row = image_datasize / (UInt32)bmpData.Height;

                        // Row example: Mono8 at 1918x1080 gives image_datasize 2071440 and row
                        // 1918, while the bitmap stride is padded to 1920, so row y goes to Scan0
                        // + y*1920 from MemPtr + y*1918.
                        if (cam_pixelformat.Contains("Mono8")) // Mono case
                        {
                            for (int y = 0; y < bmpData.Height; y++) { CopyMemory(bmpData.Scan0 + y * bmpData.Stride, pData.MemPtr + y * (int)row, row); }
                            // Reassigning the palette after the copy keeps the indexed bitmap
                            // drawn as grayscale.
                            currentimage.Palette = image_pal; // Palette to grayscale
                        }
                        else if (cam_pixelformat.Contains("BGR") || cam_pixelformat.Contains("RGB"))
                        {
                            // BGR byte order matches the 24bpp bitmap's blue-green-red layout, so
                            // rows are copied unchanged at three bytes per pixel.
                            for (int y = 0; y < bmpData.Height; y++) { CopyMemory(bmpData.Scan0 + y * bmpData.Stride, pData.MemPtr + y * (int)row, row); }
                        }
                        else if (cam_pixelformat.Contains("Bayer") && cam_pixelformat.Contains("8"))
                        {
                            // Transform bayer pixel format to BGR8 format for Bitmap
                            BGAPI2.Image transformimage = imgProcessor.CreateTransformedImage(mImage[mImageKey[pData.Id]], "BGR8");
                            // The transformed BGR8 image has three bytes per pixel like the
                            // bitmap; its rows are copied and the temporary image is released
                            // after the copy.
                            for (int y = 0; y < bmpData.Height; y++) { CopyMemory(bmpData.Scan0 + y * bmpData.Stride, transformimage.Buffer + y * (int)row, row); }
                            transformimage.Release();
                        }
                        // unlock bits of current image from buffer
                        currentimage.UnlockBits(bmpData);

                        // The filled bitmap is converted and predicted while rwLock is still held,
                        // so currentimage and aisimage_source always describe the same frame.
                        aisimage_source = predict.ConvertBitmapToImage(currentimage);
                        predictbuf();
                    }
                    finally
                    {
                        if (rwLock.IsWriteLockHeld)
                        {
                            rwLock.ExitWriteLock();
                        }
                    }
                    // Title statistics and repaint are posted to the UI thread; GigE streams
                    // report data-block counters and USB3 streams report frame counters under
                    // different node names.
                    if (pData.Parent.TLType == "GEV") // GigEVision Interface
                    {
                        this.BeginInvoke(new Action(() =>
                        {
                            if (flag_capturing)
                            {
                                this.Text = "Buffer[Delivered]:" + pData.Parent.BufferList.DeliveredCount.ToString() +
                                " - Buffer[Underrun]:" + pData.Parent.BufferList.UnderrunCount.ToString() +
                                " - Stream[DataBlockComplete]:" + pData.Parent.NodeList["DataBlockComplete"].Value.ToString() +
                                " - Stream[DataBlockInComplete]:" + pData.Parent.NodeList["DataBlockInComplete"].Value.ToString() +
                                " - Stream[DataBlockMissing]:" + pData.Parent.NodeList["DataBlockMissing"].Value.ToString();

                                // Repaints happen only when the display timer raised
                                // flag_paintmain since the last repaint, limiting redraws to about
                                // one per 32 ms tick.
                                if (flag_paintmain)
                                {
                                    pictureBox_main.Invalidate(); // Repaint display
                                    pictureBox_sub.Invalidate();
                                    pictureBox_result.Invalidate();
                                    flag_paintmain = false; // Set the flag of repainting display off
                                }
                            }
                        }
                        ));
                    }
                    else if (pData.Parent.TLType == "U3V") // USB3Vision Interface
                    {
                        this.BeginInvoke(new Action(() =>
                        {
                            if (flag_capturing)
                            {
                                this.Text = "Buffer[Delivered]:" + pData.Parent.BufferList.DeliveredCount.ToString() +
                                " - Buffer[Underrun]:" + pData.Parent.BufferList.UnderrunCount.ToString() +
                                " - Stream[GoodFrames]:" + pData.Parent.NodeList["GoodFrames"].Value.ToString() +
                                " - Stream[CorruptedFrames]:" + pData.Parent.NodeList["CorruptedFrames"].Value.ToString() +
                                " - Stream[LostFrames]:" + pData.Parent.NodeList["LostFrames"].Value.ToString();

                                if (flag_paintmain)
                                {
                                    pictureBox_main.Invalidate(); // Repaint display
                                    pictureBox_sub.Invalidate();
                                    pictureBox_result.Invalidate();
                                    flag_paintmain = false; // Set the flag of repainting display off
                                }
                            }
                        }
                        ));
                    }
                }

                // Returns the buffer to the input queue whether or not the frame was copied, so
                // dropped frames do not drain the pool of buffers.
                pData.QueueBuffer(); // Queue input buffer again
            }

        }

        // Function add every 32ms processed new buffer -> new bitmap
        private void mDataStream_NewBufferEvent(object sender, BGAPI2.Events.NewBufferEventArgs mDSEvent)
        {
            if (mDSEvent.BufferObj == null) // Buffer Timeout
            {
                addlog("Error: Buffer Timeout after 1000 msec");
            }
            else if (mDSEvent.BufferObj.IsIncomplete) // Incomplete Buffer Condition
            {
                addlog("Error: Image is incomplete");
                // Incomplete frames are not displayed or predicted; their buffer goes straight
                // back to the input queue.
                mDSEvent.BufferObj.QueueBuffer();
            }
            else // Process the buffer and queue the buffer again
            {
                // Complete buffers are handed to a task so the event thread is free for the next
                // one; copybuf queues the buffer itself, and a buffer arriving after grabbing
                // stops is not queued here.
                if (mDataStream.IsGrabbing)
                {
                    // Each buffer gets its own task, so copybuf calls can overlap; the 1 ms rwLock
                    // try lets one through at a time and drops the others.
                    Task.Run(() => { copybuf(mDSEvent.BufferObj); }); // Thread is detached for performance
                }
            }
        }

        // Function log the device event
        private void mDevice_DeviceEvent(object sender, BGAPI2.Events.DeviceEvent mDevEvent)
        {
            // Display the information about the event
            addlog("EventID[" + mDevEvent.ID + "]" + mDevEvent.Name + ":" + (mDevEvent.Timestamp / cam_timestamptickfrequency).ToString() + "sec");
        }

        // Function log the Pnp event
        private void mInterface_PnPEvent(object sender, BGAPI2.Events.PnPEventArgs mPnPEvent)
        {
            // Stored as text so Form1_FormClosing can tell a removal from a normal close; the
            // enum's ToString gives the member name DEVICEREMOVED.
            cam_PnPstatus = mPnPEvent.PnPType.ToString(); // Copy Camera PnP Status string
            if (mPnPEvent.PnPType == BGAPI2.Events.PnPType.DEVICEREMOVED)
            {
                // The message box blocks this handler until dismissed; closeforms then closes the
                // form, posting the close if this is not the UI thread.
                MessageBox.Show("S/N:" + mPnPEvent.SerialNumber + " was Removed. The software is closing.\nPlease wait for a while.", "PnP DEVICEREMOVED Event", MessageBoxButtons.OK, MessageBoxIcon.Stop);

                closeforms(); // Close the software
            }
        }

        // Function run before form display for initial setting
        private void Form1_Load(object sender, EventArgs e)
        {
            // Counts per second of the performance counter; predictbuf divides by it, so it must
            // be set before any capture starts.
            QueryPerformanceFrequency(ref timefrequencyCounter);

            // Set style to log box
            ColumnHeader ch = new ColumnHeader();
            // A Details view shows items only in its columns, so each list gets one 700-pixel
            // column before anything is added.
            ch.Width = 700;
            ch.Text = "Log";
            LogBox.Columns.Add(ch);

            ColumnHeader rh = new ColumnHeader();
            rh.Width = 700;
            rh.Text = "Result";
            ResultBox.Columns.Add(rh);

            try
            {
                // Model files are searched in a folder named model beside the executable,
                // subfolders included.
                string modelpath = AppDomain.CurrentDomain.BaseDirectory + @"model";
                // The extension test is case sensitive, so a file ending in .DITOX would not be
                // listed.
                string[] extensions = { ".ditox", ".ditir" };

                // Find AI filename that matches above extensions at model folder
                // A missing model folder lists no models.
                filepaths = (Directory.Exists(modelpath) ? Directory.EnumerateFiles(modelpath, "*.*", SearchOption.AllDirectories) : new string[0])
                     .Where(file => extensions.Contains(Path.GetExtension(file))).ToList();

                // Exact the filenames from path
                List<string> filenames = filepaths.Select(Path.GetFileName).ToList();

                // With no model file the form closes, since button_open_Click refuses to open a
                // camera without a loaded model.
                if (filenames.Count == 0) // No DravaTor Model File
                {
                    MessageBox.Show("No AImodel On PC", "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    Close();
                    return;
                }
                else
                {
                    foreach (string filename in filenames)
                    {
                        comboBox_modelpath.Items.Add(filename);
                    }
                    // Selecting the first entry and enabling the load button makes a model
                    // loadable right away.
                    if (comboBox_modelpath.Items.Count != 0)
                    {
                        comboBox_modelpath.SelectedIndex = 0;
                        comboBox_modelpath.Enabled = true;
                        button_modelload.Enabled = true;
                    }
                }

                // Create BGAPI2 Image Processor
                imgProcessor = new BGAPI2.ImageProcessor();

                addlog("ImageProcessorVer:" + imgProcessor.GetVersion());

                // The demosaicing node is optional; when present it selects the method the image
                // processor uses when copybuf transforms Bayer frames to BGR8.
                if (imgProcessor.NodeList.GetNodePresent("DemosaicingMethod"))
                {
                    imgProcessor.NodeList["DemosaicingMethod"].Value = "Baumer5x5";
                    addlog("DemosaicingMethod:" + imgProcessor.NodeList["DemosaicingMethod"].Value.ToString());
                    addlog("");
                }

                // Creates the system list singleton from an empty path; Instance below returns
                // that singleton.
                BGAPI2.SystemList.CreateInstanceFromPath("");

                systemList = BGAPI2.SystemList.Instance;

                // Refresh fills the list with the installed systems; a count of zero closes the
                // form.
                systemList.Refresh(); // Run BGAPI2 Refresh function

                if (systemList.Count == 0) // No system on PC
                {
                    MessageBox.Show("No Systems On PC", "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    Close(); // Close Form
                    return;
                }

                addlog(systemList.Count + " systems on PC"); // Display number of systems on PC

                // Both arrays are sized to the system count and filled in key order, with i as the
                // shared index.
                mSystem = Enumerable.Repeat<BGAPI2.System>(null, systemList.Count).ToArray(); // Initiate the initial array with null
                mInterface = Enumerable.Repeat<BGAPI2.Interface[]>(null, systemList.Count).ToArray(); // Initiate the initial array with null

                int i = 0; // Variable of array number
                foreach (string SysIDs in systemList.Keys) // Multiple systems case
                {
                    mSystem[i] = systemList[SysIDs]; // Create BGAPI2 System Pointer
                    // Every system is opened, even one that turns out to have no interfaces and is
                    // closed again below.
                    mSystem[i].Open(); // Open system

                    addlog("");
                    addlog("SystemType:" + mSystem[i].TLType + " [Ver:" + mSystem[i].Version + "]");
                    addlog(mSystem[i].PathName);

                    // GigE systems get optional tuning nodes, each set only when present: higher
                    // thread priority and class, 2 MiB control and message sockets and a 32 MiB
                    // stream socket (2*1024*1024 = 2097152 bytes).
                    if (mSystem[i].TLType == "GEV")
                    {
                        if (mSystem[i].NodeList.GetNodePresent("IncreaseThreadPriority"))
                        {
                            mSystem[i].NodeList["IncreaseThreadPriority"].Value = true; // Set high thread priority
                            addlog("ThreadPriority-High:" + mSystem[i].NodeList["IncreaseThreadPriority"].Value.ToString());
                        }

                        if (mSystem[i].NodeList.GetNodePresent("IncreasePriorityClass"))
                        {
                            mSystem[i].NodeList["IncreasePriorityClass"].Value = true; // Set high priority class
                            addlog("ClassPriority-High:" + mSystem[i].NodeList["IncreasePriorityClass"].Value.ToString());
                        }

                        if (mSystem[i].NodeList.GetNodePresent("ControlSocketSize"))
                        {
                            mSystem[i].NodeList["ControlSocketSize"].Value = 2L * 1024 * 1024; // Set 2 MBytes socket size
                            addlog("ControlSocketSize:" + mSystem[i].NodeList["ControlSocketSize"].Value.ToString());
                        }

                        if (mSystem[i].NodeList.GetNodePresent("StreamSocketSize"))
                        {
                            mSystem[i].NodeList["StreamSocketSize"].Value = 32L * 1024 * 1024; // Set 32 MBytes socket size
                            addlog("StreamSocketSize:" + mSystem[i].NodeList["StreamSocketSize"].Value.ToString());
                        }

                        if (mSystem[i].NodeList.GetNodePresent("MessageSocketSize"))
                        {
                            mSystem[i].NodeList["MessageSocketSize"].Value = 2L * 1024 * 1024; // Set 2 MBytes socket size
                            addlog("MessageSocketSize:" + mSystem[i].NodeList["MessageSocketSize"].Value.ToString());
                        }
                    }

                    // Find BGAPI2 Interface number on PC
                    interfaceList = mSystem[i].Interfaces;
                    // Interfaces are refreshed with a 100 ms argument; when none are found the
                    // system is closed and mInterface[i] stays null.
                    interfaceList.Refresh(100); // Interface refresh every 100msec

                    if (interfaceList.Count == 0) // No interface for current BGAPI2 System
                    {
                        addlog("No Interface on System[" + mSystem[i].TLType + "]");
                        mSystem[i].Close(); // Close BGAPI2 System
                    }
                    else // BGAPI2 Interface exists 
                    {
                        addlog(interfaceList.Count + " interfaces On System[" + mSystem[i].TLType + "]");

                        // Sized to this system's interface count, with j following the interface
                        // key order.
                        mInterface[i] = new BGAPI2.Interface[interfaceList.Count]; // Create BGAPI2 Interface Pointer 
                        int j = 0; // Variable of array number
                        foreach (string intIDs in interfaceList.Keys) // Multiple interface case
                        {
                            mInterface[i][j] = interfaceList[intIDs]; // Create BGAPI2 Interface Pointer
                            // Every interface is opened and gets the PnP handler, including ones
                            // later found to have no devices.
                            mInterface[i][j].Open(); // Open Interfaces

                            // Category the information about interface
                            addlog("InterfaceType:" + mInterface[i][j].TLType + " [" + mInterface[i][j].DisplayName + "]");

                            // Register PnP event of BGAPI2 Interface
                            mInterface[i][j].RegisterPnPEvent(BGAPI2.Events.EventMode.EVENT_HANDLER);
                            // Add PnP event handler of BGAPI2 Interface
                            mInterface[i][j].PnPEvent
                                += new BGAPI2.Events.InterfaceEventControl.PnPEventHandler(mInterface_PnPEvent);
                            addlog("AddPnPEvent:" + mInterface[i][j].DisplayName);

                            // Find BGAPI2 Device number on current interface
                            deviceList = mInterface[i][j].Devices;
                            // Devices are refreshed with 100 ms; an interface without devices is
                            // closed again.
                            deviceList.Refresh(100); // Device refresh every 100msec

                            if (deviceList.Count == 0)
                            {
                                addlog("No devices on [" + mInterface[i][j].DisplayName + "]");
                                mInterface[i][j].Close();
                            }
                            else
                            {
                                addlog(deviceList.Count + " devices On [" + mInterface[i][j].DisplayName + "]");
                                foreach (string DevIDs in deviceList.Keys)
                                {
                                    // Devices are only recorded here, not opened;
                                    // button_open_Click looks the chosen one up again by its
                                    // stored ID.
                                    mDevice = deviceList[DevIDs]; // Create BGAPI2 Device Pointer
                                    ArrayList camerainformation = new ArrayList();
                                    camerainformation.Add(DevIDs);
                                    camerainformation.Add(mDevice.Model);
                                    camerainformation.Add(mDevice.SerialNumber);
                                    camerainformation.Add(i);
                                    camerainformation.Add(j);
                                    list_cam.Add(camerainformation); // Add information of connected devices
                                    addlog("Model:" + mDevice.Model + " [S/N:" + mDevice.SerialNumber + "]");
                                    // The combo text is model and serial joined by a dash; the new
                                    // item index equals the index of the entry just added to
                                    // list_cam.
                                    comboBox_cam.Items.Add(((ArrayList)list_cam[list_cam.Count - 1])[1]?.ToString() + " - " + ((ArrayList)list_cam[list_cam.Count - 1])[2]?.ToString()); // Add combobox


                                    // For each GigE device the system's highest action-interface
                                    // slot is pointed at this interface's subnet address, so
                                    // action commands sent by button_sendtrigger_Click go out on
                                    // it.
                                    if (mSystem[i].TLType == "GEV")
                                    {
                                        // Choose max ip interface for broadcast
                                        mSystem[i].NodeList["ActionInterfaceIPSelector"].Value = mSystem[i].NodeList["ActionInterfaceIPSelector"].Max;
                                        // Set action ip address by subnetmask
                                        mSystem[i].NodeList["ActionInterfaceIPAdd"].Value = mInterface[i][j].NodeList["GevInterfaceSubnetIPAddress"].Value;
                                        // Print result of action ip address
                                        addlog("AddActionInterfaceIP:" + mSystem[i].NodeList["ActionInterfaceIP"].Value.ToString());
                                    }
                                }
                            }
                            j++;
                        }
                    }
                    i++;
                }
                addlog("");

                // Without any camera the form closes; otherwise the first camera is preselected.
                if (comboBox_cam.Items.Count != 0)
                {
                    comboBox_cam.SelectedIndex = 0;
                }
                else // Camera does not exist on PC
                {
                    MessageBox.Show("No Camera devices On PC", "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    Close();
                    return;
                }

                // Set Style to Log Box
                this.SetStyle(ControlStyles.ResizeRedraw, true);
                this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
                this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
                this.SetStyle(ControlStyles.Opaque, true);
                // ListView's DoubleBuffered property is not public, so reflection sets it on both
                // lists to reduce flicker while rows are added at frame rate.
                typeof(ListView).GetProperty("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(ResultBox, true);
                typeof(ListView).GetProperty("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(LogBox, true);


            }
            catch (BGAPI2.Exceptions.IException ex)
            {
                // BGAPI2 errors here are only logged; the form stays open with whatever was listed
                // before the failure.
                addlog("ErrorType:" + ex.GetType());
                addlog("ErrorException:" + ex.GetErrorDescription());
                addlog("in function:" + ex.GetFunctionName());
                addlog("Error:Form1_Load");
            }
        }

        // Function run after form closed for removing
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Both timers stop first, since timer_framerate reads bufferList, which is about
                // to be released.
                timer_displayrefresh.Enabled = false;
                timer_framerate.Enabled = false;
                // After a removal the camera cannot be commanded, so acquisition is not stopped
                // through it; buffers, device, interfaces and systems are released directly.
                if (cam_PnPstatus == "DEVICEREMOVED") // Read out whether camera disconnected or not
                {
                    release_Buffer();

                    if (mDevice != null)
                    {
                        if (mDevice.IsOpen)
                        {
                            mDevice.UnregisterDeviceEvent();
                            mDevice.RegisterDeviceEvent(BGAPI2.Events.EventMode.UNREGISTERED);
                            mDevice.Close();
                        }
                    }

                    release_InterfaceAndSystem();
                }
                else // Camera connected
                {

                    // When capturing, shutdown mirrors button_close_Click: stop, optional abort,
                    // clear flag_capturing, wait for pending deliveries, then release under
                    // rwLock.
                    if (flag_capturing)
                    {
                        // Stop acquisition
                        mDevice.RemoteNodeList["AcquisitionStop"].Execute();

                        if (mDevice.RemoteNodeList.GetNodePresent("AcquisitionAbort") &&
                            mDevice.RemoteNodeList.GetNodePresent("AcquisitionStatus"))
                        {
                            // Abort runs only when the camera still reports acquisition active
                            // after the stop command.
                            if ((bool)mDevice.RemoteNodeList["AcquisitionStatus"].Value)
                            {
                                // Stop acquisition immediately
                                mDevice.RemoteNodeList["AcquisitionAbort"].Execute();
                            }
                        }
                        // Clearing the flag makes copybuf and predictbuf skip new frames and stops
                        // the paint handlers from drawing.
                        flag_capturing = false; // Set the flag of capturing display off

                        while (bufferList.AwaitDeliveryCount != 0)
                        {
                            // Wait delivery of all buffers
                            Thread.Yield();
                        }

                        // Waits for a frame still in copybuf, as button_close_Click does.
                        rwLock.EnterWriteLock();
                        release_Buffer();
                        rwLock.ExitWriteLock();

                        if (mDevice != null)
                        {
                            if (mDevice.IsOpen)
                            {
                                mDevice.UnregisterDeviceEvent(); // Remove BGAPI2 Device Event
                                mDevice.RegisterDeviceEvent(BGAPI2.Events.EventMode.UNREGISTERED); // Reset event mode
                                mDevice.Close();
                            }
                        }
                    }
                    release_InterfaceAndSystem();

                }
                // The locks and predictor are released last; the predictor is disposed only if a
                // model session exists.
                list_cam.Clear(); // Remove information of cameras
                rwLock.Dispose(); // Release the lock variable
                predictLock.Dispose();
                resultLock.Dispose();
                if (predict.CheckSession()) { predict.Dispose(); }
            }
            catch (BGAPI2.Exceptions.IException ex)
            {
                addlog("ErrorType:" + ex.GetType());
                addlog("ErrorException:" + ex.GetErrorDescription());
                addlog("in function:" + ex.GetFunctionName());
                addlog("Error:Form1_FormClosing");
            }
        }

        // Function release buffer
        private void release_Buffer()
        {
            try
            {
                // The stream stops grabbing and its new-buffer handler is detached before any
                // buffer is discarded or removed.
                if (mDataStream != null)
                {
                    if (mDataStream.IsGrabbing)
                    {
                        // Stop data stream
                        mDataStream.AbortAcquisition();
                    }

                    mDataStream.UnregisterNewBufferEvent(); // Remove new buffer event
                    // The handler is added again at each open, so it is taken off here.
                    mDataStream.NewBufferEvent -= new BGAPI2.Events.DataStreamEventControl.NewBufferEventHandler(this.mDataStream_NewBufferEvent);
                    mDataStream.RegisterNewBufferEvent(BGAPI2.Events.EventMode.UNREGISTERED); // Reset event mode

                }

                if (bufferList != null)
                {
                    // DiscardAllBuffers empties the queues; RemoveAll then takes the buffers out
                    // of the list only if any remain.
                    bufferList.DiscardAllBuffers(); // Discard all buffers
                    if (bufferList.Count != 0)
                    {
                        bufferList.RemoveAll(); // Remove all buffers
                    }

                    // Array.IndexOf returns -1 only when no slot is null, which happens when
                    // create_currentbitmap built an Image for every buffer on the Bayer path;
                    // otherwise no Image is released.
                    if (Array.IndexOf(mImage, null) == -1)
                    {
                        // The Id-to-index map is emptied so the next Bayer open starts from an
                        // empty map.
                        mImageKey.Clear();
                        // Release all image buffers
                        for (int i = 0; i < mImage.Length; i++)
                        {
                            mImage[i].Release();
                        }

                    }

                    // All display bitmaps are disposed; the next open creates new ones in
                    // create_currentbitmap.
                    if (currentimage != null)
                    {
                        currentimage.Dispose(); // Release current image
                    }
                    if (predictimage != null)
                    {
                        predictimage.Dispose(); // Release predict image
                    }
                    for (int i = 0; i < resultsimage.Length; i++)
                    {
                        if (resultsimage[i] != null) { resultsimage[i].Dispose(); }
                    }

                    // Both predictor images are reset to new empty instances for the next capture.
                    aisimage_source = new Dravator.Predictor.AisvImage();
                    aisimage_result = new Dravator.Predictor.AisvImage();
                }

                // The stream is closed last, after its buffers are gone.
                if (mDataStream != null)
                {
                    if (mDataStream.IsOpen)
                    {
                        mDataStream.Close(); // Close BGAPI2 Data Stream
                    }
                }
            }
            catch (BGAPI2.Exceptions.IException ex)
            {
                addlog("ErrorType:" + ex.GetType());
                addlog("ErrorException:" + ex.GetErrorDescription());
                addlog("in function:" + ex.GetFunctionName());
                addlog("Error:release_buffer");
            }
        }

        // Function release system and interface
        private void release_InterfaceAndSystem()
        {
            try
            {
                // systemList is null when Form1_Load closed the form before listing systems.
                for (int i = 0; systemList != null && i < systemList.Count; i++)
                {
                    // Systems are walked by index in the order Form1_Load used, and j ranges over
                    // each system's current interface count.
                    for (int j = 0; j < mSystem[i].Interfaces.Count; j++) // Repeat the number of interface
                    {
                        // For each open interface the PnP event is removed and, for GigE, the
                        // highest action slot is cleared before the interface closes.
                        if (mInterface != null)
                        {
                            if (mInterface[i][j].IsOpen)
                            {
                                // Remove PnP event of BGAPI2 Interface
                                mInterface[i][j].UnregisterPnPEvent();

                                if (mInterface[i][j].TLType == "GEV")
                                {
                                    // Clear Action Interface
                                    mSystem[i].NodeList["ActionInterfaceIPSelector"].Value = (long)mSystem[i].NodeList["ActionInterfaceIPSelector"].Max;
                                    mSystem[i].NodeList["ActionInterfaceIPRemove"].Execute();
                                }

                                mInterface[i][j].Close(); // Close BGAPI2 Interface
                            }
                        }
                    }
                    if (mSystem != null)
                    {
                        if (mSystem[i].IsOpen)
                        {
                            // Close BGAPI2 System
                            mSystem[i].Close();
                        }
                    }

                    imgProcessor.Dispose(true);
                }
            }
            catch (BGAPI2.Exceptions.IException ex)
            {
                addlog("ErrorType:" + ex.GetType());
                addlog("ErrorException:" + ex.GetErrorDescription());
                addlog("in function:" + ex.GetFunctionName());
                addlog("Error:release_InterfaceAndSystem");
            }
        }

        // Function close button clicked
        private void button_close_Click(object sender, EventArgs e)
        {
            try
            {
                // Stop timers refresh number
                timer_displayrefresh.Enabled = false;
                timer_framerate.Enabled = false;
                // Stop acquisition
                flag_capturing = false;

                // flag_capturing was cleared before the stop command, so copybuf tasks and their
                // UI callbacks stop touching the stream and bitmaps.
                mDevice.RemoteNodeList["AcquisitionStop"].Execute();
                if (mDevice.RemoteNodeList.GetNodePresent("AcquisitionAbort") && mDevice.RemoteNodeList.GetNodePresent("AcquisitionStatus"))
                {
                    if ((bool)mDevice.RemoteNodeList["AcquisitionStatus"].Value)
                    {
                        // Stop acquisition immediately
                        mDevice.RemoteNodeList["AcquisitionAbort"].Execute();
                        addlog("Abort Image Output");
                    }
                }
                addlog("Stop Capturing");

                // Waits, yielding the thread, until no buffer is pending delivery, so nothing new
                // reaches copybuf after the release.
                while (bufferList.AwaitDeliveryCount != 0)
                {
                    // Wait delivery of all buffers
                    Thread.Yield();
                }

                // A frame still in copybuf holds rwLock (and predictLock and resultLock inside it),
                // so taking it waits for that frame before its buffers and bitmaps are released.
                rwLock.EnterWriteLock();
                release_Buffer();
                rwLock.ExitWriteLock();

                if (mDevice != null)
                {
                    if (mDevice.IsOpen)
                    {
                        mDevice.UnregisterDeviceEvent(); // Remove BGAPI2 Device Event
                        mDevice.DeviceEvent -= new BGAPI2.Events.DeviceEventControl.DeviceEventHandler(mDevice_DeviceEvent); // added again at the next open
                        mDevice.RegisterDeviceEvent(BGAPI2.Events.EventMode.UNREGISTERED); // Reset event mode
                        mDevice.Close(); // Close BGAPI2 Device
                    }
                }
                // mDevice keeps its reference after closing, so Model and SerialNumber can still
                // be read for the log line.
                addlog("Model:" + mDevice.Model + "[S/N:" + mDevice.SerialNumber + "] was closed");

                // Restores the idle state with camera and model selection usable and capture
                // controls disabled; change_Features enables the frame-rate and gamma spin boxes
                // again at the next open.
                comboBox_cam.Enabled = true;
                button_open.Enabled = true;
                button_close.Enabled = false;
                button_save.Enabled = false;
                button_triggermode.Enabled = false;
                button_sendtrigger.Enabled = false;
                button_whitebalance.Enabled = false;
                numericUpDown_exposure.Enabled = false; // NumericUpDown Exposure
                numericUpDown_gain.Enabled = false; // NumericUpDown Gain
                numericUpDown_framerate.Enabled = false; // NumericUpDown AcquisitionFrameRate
                numericUpDown_gamma.Enabled = false; // NumericUpDown Gamma
                checkBox_framerate.Enabled = false; // Checkbox AcquisitionFrameRate
                checkBox_gamma.Enabled = false; // Checkbox Gamma
                comboBox_modelpath.Enabled = true;
                button_modelload.Enabled = true;
                addlog("");
            }
            catch (BGAPI2.Exceptions.IException ex)
            {
                addlog("ErrorType:" + ex.GetType());
                addlog("ErrorException:" + ex.GetErrorDescription());
                addlog("in function:" + ex.GetFunctionName());
                addlog("Error:button_close_Click");
            }
        }

        // Function open button clicked
        private void button_open_Click(object sender, EventArgs e)
        {
            try
            {
                // A model must be loaded first because every frame is passed to predict.Predict.
                if (!predict.CheckSession())
                {
                    MessageBox.Show("Please Load AI Model First", "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return;
                }
                int comboBox_camindex = comboBox_cam.SelectedIndex; // Selected index of combobox
                // Reads the device ID, system index and interface index stored for the selected
                // combo entry in Form1_Load.
                var list_cam_DevIDs = ((ArrayList)list_cam[comboBox_camindex])[0];
                var systemnumber = ((ArrayList)list_cam[comboBox_camindex])[3];
                var interfacenumber = ((ArrayList)list_cam[comboBox_camindex])[4];

                // The device list of the stored interface is refreshed again with 100 ms before
                // the device is looked up.
                deviceList = mInterface[(int)systemnumber][(int)interfacenumber].Devices;
                deviceList.Refresh(100); // Search every 100ms

                if (deviceList.Count == 0) // Searching failed
                {
                    addlog("there is not such device");
                }
                else // Device searched
                {
                    mDevice = deviceList[(string)list_cam_DevIDs]; // Create BGAPI2 Device with number of combobox index

                    if (mDevice.TLType == "GEV") // GigE GVSP Interface case
                    {
                        // The GigE system index is kept for the action-command nodes used by
                        // change_Features and button_sendtrigger_Click.
                        systemnumber_gige = (int)systemnumber;
                        // Compare subnet between device and interface
                        long ifSubnetIP = (long)mDevice.Parent.NodeList["GevInterfaceSubnetIPAddress"].Value
                            & (long)mDevice.Parent.NodeList["GevInterfaceSubnetMask"].Value;
                        // Both sides are reduced to their network part by AND-ing address with
                        // mask; an interface and device in the same subnet give equal values.
                        long dvSubnetIP = (long)mDevice.NodeList["GevDeviceIPAddress"].Value
                            & (long)mDevice.NodeList["GevDeviceSubnetMask"].Value;
                        if (dvSubnetIP == ifSubnetIP)
                            addlog("Device IP Address:" + mDevice.NodeList["GevDeviceIPAddress"].Value.ToString());
                        else // Error case
                        {
                            MessageBox.Show("The camera has wrong subnet.\nPlease check IP Address by using [Baumer IP Config Tool].",
                                "Wrong Subnet Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            // A subnet mismatch closes the whole form, not only this open attempt.
                            closeforms(); // Close Form
                            return;
                        }
                    }
                    // Order: open the device, attach the device event, set features, create and
                    // queue buffers, build bitmaps, then start the stream before the camera so
                    // buffers are waiting when the first frame arrives.
                    mDevice.Open(); // Open Device
                    mDevice.RegisterDeviceEvent(BGAPI2.Events.EventMode.EVENT_HANDLER); // Register event handler mode
                    mDevice.DeviceEvent += new BGAPI2.Events.DeviceEventControl.DeviceEventHandler(mDevice_DeviceEvent); // Add BGAPI2 Device Event Handler

                    addlog("Model:" + mDevice.Model + " [S/N:" + mDevice.SerialNumber + "] was opened");

                    change_Features(); // Call change features function for initial setting
                    create_Buffers(); // Call create buffers function for initial setting
                    create_currentbitmap(); // Call create currentbitmap function for initial setting

                    // Start data stream acquisition
                    mDataStream.StartAcquisition();

                    // Execute acquisition start feature
                    mDevice.RemoteNodeList["AcquisitionStart"].Execute();
                    // The fps counter restarts from zero to match the new buffer list's
                    // DeliveredCount.
                    counter_lastframe = 0;
                    flag_capturing = true; // Set the flag of capturing display on
                    addlog("Start Capturing");

                    // The white balance button is offered only when the camera has an available
                    // auto white balance node.
                    if (mDevice.RemoteNodeList.GetNodePresent("BalanceWhiteAuto"))
                    {
                        if (mDevice.RemoteNodeList["BalanceWhiteAuto"].IsAvailable)
                        {
                            button_whitebalance.Enabled = true;
                        }
                    }
                    comboBox_cam.Enabled = false;
                    button_open.Enabled = false;
                    button_close.Enabled = true;
                    button_save.Enabled = true;
                    button_triggermode.Enabled = true;
                    button_sendtrigger.Enabled = true;
                    numericUpDown_exposure.Enabled = true; // Exposure
                    numericUpDown_gain.Enabled = true; // Gain
                    // The frame-rate and gamma spin boxes were already enabled by change_Features.
                    checkBox_framerate.Enabled = true; // AcquisitionFrameRate
                    checkBox_gamma.Enabled = true; // Gamma
                    comboBox_modelpath.Enabled = false;
                    button_modelload.Enabled = false;

                    // Timers start last, once bufferList exists, because timer_framerate reads its
                    // DeliveredCount.
                    timer_displayrefresh.Enabled = true; // Refresh display number
                    timer_framerate.Enabled = true;
                    addlog("");
                }
            }
            catch (BGAPI2.Exceptions.IException ex)
            {
                addlog("ErrorType:" + ex.GetType());
                addlog("ErrorException:" + ex.GetErrorDescription());
                addlog("in function:" + ex.GetFunctionName());
                addlog("Error:button_open_Click");
            }
        }
        /// <summary>
        /// Puts the opened camera into a known state and syncs the spin boxes and check boxes with
        /// it; button_open_Click calls it before buffers exist, and a BGAPI2 error skips all
        /// settings after it.
        /// </summary>
        private void change_Features()
        {
            try
            {
                // GigE software triggering uses action commands: device and system get the same
                // key, group key and mask (1), so a command sent by the system matches this
                // device.
                if (mDevice.TLType == "GEV")
                {
                    // Set action signal for software trigger with GigE device
                    mDevice.RemoteNodeList["ActionDeviceKey"].Value = 1L;
                    mDevice.RemoteNodeList["ActionGroupKey"].Value = 1L;
                    mDevice.RemoteNodeList["ActionGroupMask"].Value = 1L;
                    // Set action signal for software trigger with GigE system
                    mSystem[systemnumber_gige].NodeList["ActionDeviceKey"].Value = 1L;
                    mSystem[systemnumber_gige].NodeList["ActionGroupKey"].Value = 1L;
                    mSystem[systemnumber_gige].NodeList["ActionGroupMask"].Value = 1L;
                }

                if (mDevice.TLType == "GEV") // GigE Case
                {
                    // Packet size is set to the largest the camera allows, under whichever of the
                    // two node names the camera provides.
                    if (mDevice.RemoteNodeList.GetNodePresent("GevSCPSPacketSize"))
                    {
                        mDevice.RemoteNodeList["GevSCPSPacketSize"].Value =
                            mDevice.RemoteNodeList["GevSCPSPacketSize"].Max;
                        addlog("SCPSPacketSize:" + mDevice.RemoteNodeList["GevSCPSPacketSize"].Value.ToString() + "byte");
                    }
                    if (mDevice.RemoteNodeList.GetNodePresent("DeviceStreamChannelPacketSize"))
                    {
                        // Set maximum Stream Channel Packet size
                        mDevice.RemoteNodeList["DeviceStreamChannelPacketSize"].Value =
                            mDevice.RemoteNodeList["DeviceStreamChannelPacketSize"].Max;
                        addlog("StreamChannelPacketSize:"
                            + mDevice.RemoteNodeList["DeviceStreamChannelPacketSize"].Value.ToString() + "byte");
                    }
                    if (mDevice.RemoteNodeList.GetNodePresent("GevSCPD"))
                    {
                        // Print inter-packet delay for one channel
                        addlog("SCPD:" + mDevice.RemoteNodeList["GevSCPD"].Value.ToString() + "tick");
                    }
                    if (mDevice.RemoteNodeList.GetNodePresent("GevSCFTD"))
                    {
                        // Print inter-frame delay for one channel
                        addlog("SCFTD:" + mDevice.RemoteNodeList["GevSCFTD"].Value.ToString() + "tick");
                    }
                }

                // Change the feature setting of camera
                if (mDevice.RemoteNodeList.GetNodePresent("ExposureAuto"))
                {
                    // Auto exposure is switched off first so the fixed 16000 below can be written.
                    if (mDevice.RemoteNodeList["ExposureAuto"].IsWriteable)
                    { mDevice.RemoteNodeList["ExposureAuto"].Value = "Off"; }
                }
                mDevice.RemoteNodeList["ExposureTime"].Value = 16000.0;
                // The (long) casts drop fractions from the node's Max and Value, so the spin box
                // shows whole microseconds.
                numericUpDown_exposure.Maximum = (long)mDevice.RemoteNodeList["ExposureTime"].Max;
                numericUpDown_exposure.Value = (long)mDevice.RemoteNodeList["ExposureTime"].Value;
                if (mDevice.RemoteNodeList.GetNodePresent("ExposureAuto"))
                {
                    if (mDevice.RemoteNodeList["ExposureAuto"].IsWriteable)
                    {
                        mDevice.RemoteNodeList["ExposureAuto"].Value = "Continuous";
                        // Changing the spin box to 0 raises numericUpDown_exposure_ValueChanged,
                        // which writes Continuous again and caps auto exposure at 64000; 0 in that
                        // box means auto.
                        numericUpDown_exposure.Value = 0;
                    }
                }
                if (mDevice.RemoteNodeList.GetNodePresent("GainAuto"))
                {
                    if (mDevice.RemoteNodeList["GainAuto"].IsWriteable)
                        mDevice.RemoteNodeList["GainAuto"].Value = "Off";
                }
                // Gain is fixed at 1.0 with auto off; unlike exposure, auto gain is not switched
                // back on here.
                mDevice.RemoteNodeList["Gain"].Value = 1.0;
                numericUpDown_gain.Maximum = (long)mDevice.RemoteNodeList["Gain"].Max;
                numericUpDown_gain.Value = (long)mDevice.RemoteNodeList["Gain"].Value;
                if (mDevice.RemoteNodeList.GetNodePresent("BalanceWhiteAuto"))
                {
                    if (mDevice.RemoteNodeList["BalanceWhiteAuto"].IsWriteable)
                    {
                        mDevice.RemoteNodeList["BalanceWhiteAuto"].Value = "Off";
                        addlog("CurrentBalanceWhiteAuto:" + mDevice.RemoteNodeList["BalanceWhiteAuto"].Value.ToString());
                    }
                }
                // Checking the box raises checkBox_framerate_CheckedChanged when it was unchecked,
                // which writes the spin box's current value; the range and the 20.0 below then
                // replace it.
                mDevice.RemoteNodeList["AcquisitionFrameRateEnable"].Value = true;
                checkBox_framerate.Checked = true;
                checkBox_framerate.Text = "On";
                numericUpDown_framerate.Enabled = true;
                numericUpDown_framerate.Minimum = (long)mDevice.RemoteNodeList["AcquisitionFrameRate"].Min;
                numericUpDown_framerate.Maximum = (long)mDevice.RemoteNodeList["AcquisitionFrameRate"].Max;
                // The rate is written before being read back, so the spin box shows the value the
                // camera accepted rounded to two places; setting the box also raises
                // numericUpDown_framerate_ValueChanged.
                mDevice.RemoteNodeList["AcquisitionFrameRate"].Value = 20.0;
                numericUpDown_framerate.Value = (decimal)Math.Round((double)mDevice.RemoteNodeList["AcquisitionFrameRate"].Value, 2, MidpointRounding.AwayFromZero);
                // Free-running capture: trigger mode off and source All, with the button text
                // matching.
                mDevice.RemoteNodeList["TriggerMode"].Value = "Off";
                mDevice.RemoteNodeList["TriggerSource"].Value = "All";
                button_triggermode.Text = "TriggerMode:Off";
                // Gamma follows the same pattern as frame rate: enable the LUT, take the range,
                // write 0.45 and show the read-back value rounded.
                mDevice.RemoteNodeList["LUTEnable"].Value = true;
                checkBox_gamma.Checked = true;
                checkBox_gamma.Text = "On";
                numericUpDown_gamma.Enabled = true;
                // The (long) casts drop the fraction of the gamma range, so a fractional Min
                // becomes the whole number below it for the spin box.
                numericUpDown_gamma.Minimum = (long)mDevice.RemoteNodeList["Gamma"].Min;
                numericUpDown_gamma.Maximum = (long)mDevice.RemoteNodeList["Gamma"].Max;
                mDevice.RemoteNodeList["Gamma"].Value = 0.45;
                numericUpDown_gamma.Value = (decimal)Math.Round((double)mDevice.RemoteNodeList["Gamma"].Value, 2, MidpointRounding.AwayFromZero);

                if (mDevice.RemoteNodeList.GetNodePresent("DeviceTemperature"))
                {
                    if (mDevice.RemoteNodeList["DeviceTemperature"].IsReadable)
                    {
                        addlog("DeviceTemperature:" + mDevice.RemoteNodeList["DeviceTemperature"].Value.ToString() + "degrees");
                    }
                }

                if (mDevice.RemoteNodeList.GetNodePresent("EventSelector"))
                {
                    // Walks every EventSelector entry and turns notification off for each one the
                    // camera offers.
                    if (mDevice.RemoteNodeList["EventNotification"].EnumNodeList["On"].IsAvailable)
                    {
                        BGAPI2.Node NodeSymbolicValue = null; // Node object
                        for (ulong i = 0; i < mDevice.RemoteNodeList["EventSelector"].EnumNodeList.Count; i++)
                        { // Repeat the type number of nodes
                            NodeSymbolicValue = mDevice.RemoteNodeList["EventSelector"].EnumNodeList[i]; // Copy Node to NodeSymbolicValue element in order
                            if (NodeSymbolicValue.IsAvailable)
                            { // Check node uses the current camera
                                mDevice.RemoteNodeList["EventSelector"].Value = NodeSymbolicValue.Value; // Assign the node value to event selector symbolic value 
                                mDevice.RemoteNodeList["EventNotification"].Value = "Off"; // Assign Off value to event notification symbolic value
                            }
                        }
                        addlog("AllDeviceEvent: -> Off");
                    }
                }

                // Check Camera Timestamp Tick Frequency
                if (mDevice.RemoteNodeList.GetNodePresent("GevTimestampTickFrequency"))
                {
                    // GigE cameras report their own tick rate; any other camera falls back to
                    // 1000000000 ticks per second.
                    cam_timestamptickfrequency = (long)mDevice.RemoteNodeList["GevTimestampTickFrequency"].Value;
                }
                else // Assuming the timestamp tick frequency is 1GHz
                {
                    cam_timestamptickfrequency = 1000000000;
                }

                // Logged as the tick period: 1000000000 / 125000000 gives 8 ns.
                addlog("TimestampTickFrequency:" + (1000000000 / cam_timestamptickfrequency) + "ns");

                if (mDevice.RemoteNodeList.GetNodePresent("ReadOutTime"))
                {
                    if (mDevice.RemoteNodeList["ReadOutTime"].IsReadable)
                    {
                        addlog("ReadOutTime:" + mDevice.RemoteNodeList["ReadOutTime"].Value.ToString() + "us");
                    }
                }

            }
            catch (BGAPI2.Exceptions.IException ex)
            {
                addlog("ErrorType:" + ex.GetType());
                addlog("ErrorException:" + ex.GetErrorDescription());
                addlog("in function:" + ex.GetFunctionName());
                addlog("Error:change_features");
            }
        }

        /// <summary>
        /// Opens the device's data streams, creates and queues num_buffer buffers and attaches the
        /// new-buffer handler; create_currentbitmap needs bufferList from here to build the Bayer
        /// images.
        /// </summary>
        private void create_Buffers()
        {
            try
            {
                datastreamList = mDevice.DataStreams;
                // Refresh lists the device's streams; when none are found the form closes.
                datastreamList.Refresh(); // Search BGAPI2 DataStream

                if (datastreamList.Count == 0)
                {
                    MessageBox.Show("Can not find Stream on this device", "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    closeforms(); // Close Form
                    return;
                }
                else
                {
                    addlog(datastreamList.Count + " datastreams On[Model:" + mDevice.Model + "]");

                    // Every stream is opened, and mDataStream ends as the last one in key order.
                    foreach (string DstIDs in datastreamList.Keys)
                    {
                        mDataStream = datastreamList[DstIDs]; // Create BGAPI2 DataStream
                        mDataStream.Open(); // Open BGAPI2 Datastream
                    }

                    addlog("datastreams was opened");

                    // Driver Setting
                    if (mDataStream.NodeList.GetNodePresent("StreamDriverModel"))
                    {
                        addlog("DriverType:" + mDataStream.NodeList["StreamDriverModel"].Value.ToString());
                        // With a filter driver, its buffer count is set to 5000 when that node
                        // exists.
                        if ((string)mDataStream.NodeList["StreamDriverModel"].Value == "Filter")
                        {
                            if (mDataStream.NodeList.GetNodePresent("FilterDriverBufferCount"))
                            {
                                mDataStream.NodeList["FilterDriverBufferCount"].Value = 5000L; // Default 5000
                                addlog("FilterDriverBufferCount:" + mDataStream.NodeList["FilterDriverBufferCount"].Value.ToString());
                            }
                        }
                    }

                    bufferList = mDataStream.BufferList;

                    // Allocate and announce image buffers and queue them
                    for (int i = 0; i < num_buffer; i++)
                    {
                        // num_buffer (30) buffers are created and added to the stream's list one
                        // by one.
                        BGAPI2.Buffer pBuffer = new BGAPI2.Buffer(); // Create BGAPI2 Buffer Pointer
                        bufferList.Add(pBuffer);
                    }
                    // mImage starts with all slots null; create_currentbitmap fills it only for
                    // Bayer formats.
                    mImage = Enumerable.Repeat<BGAPI2.Image>(null, num_buffer).ToArray(); // Image convert buffer

                    // Every buffer is queued for acquisition before the event handler is attached
                    // and before StartAcquisition.
                    bufferList.FlushAllToInputQueue(); // Add all buffers to the buffer input queue.

                    addlog(bufferList.Count + " buffers was allocated");

                    // Register New Buffer Event
                    mDataStream.RegisterNewBufferEvent(BGAPI2.Events.EventMode.EVENT_HANDLER);
                    // Add New Buffer Event Handler
                    mDataStream.NewBufferEvent
                        += new BGAPI2.Events.DataStreamEventControl.NewBufferEventHandler(this.mDataStream_NewBufferEvent);
                }

            }
            catch (BGAPI2.Exceptions.IException ex)
            {
                addlog("ErrorType:" + ex.GetType());
                addlog("ErrorException:" + ex.GetErrorDescription());
                addlog("in function:" + ex.GetFunctionName());
                addlog("Error:create_buffers");
            }
        }

        // Function create bitmap for display
        private void create_currentbitmap()
        {
            try
            {
                // Create current image (8bit) for display
                cam_pixelformat = mDevice.RemoteNodeList["PixelFormat"].Value.ToString();
                // Width and Height are read as long and narrowed to int; all later sizes come from
                // these two values.
                cam_width = (int)((long)mDevice.RemoteNodeList["Width"].Value);
                cam_height = (int)((long)mDevice.RemoteNodeList["Height"].Value);

                // Mono8 uses an 8bpp indexed bitmap at one byte per pixel, so 1920x1080 needs
                // 2073600 bytes per frame.
                if (cam_pixelformat.Contains("Mono8")) // Mono8 pixel format
                {
                    image_datasize = (UInt32)(cam_width * cam_height); // Bytes = number of pixels
                    currentimage = new Bitmap(cam_width, cam_height,
                        PixelFormat.Format8bppIndexed); // Create currentimage for capturing
                    predictimage = new Bitmap(cam_width, cam_height,
                        PixelFormat.Format8bppIndexed); // Create predictimage for prediction
                    // The history slots are filled from one bitmap of the frame's size and format.
                    resultsimage = Enumerable.Repeat<Bitmap>(new Bitmap(cam_width, cam_height, PixelFormat.Format8bppIndexed), num_resultview).ToArray();
                }
                else if (cam_pixelformat.Contains("Bayer") && cam_pixelformat.Contains("8"))
                { // Bayer8 pixel format
                    // Bayer8 frames become 24bpp bitmaps because copybuf transforms them to BGR8
                    // first, three bytes per pixel: 1920x1080 needs 6220800 bytes.
                    image_datasize = (UInt32)(cam_width * cam_height * 3); // Bytes = 3 * number of pixels
                    currentimage = new Bitmap(cam_width, cam_height,
                        PixelFormat.Format24bppRgb); // Create currentimage for capturing
                    predictimage = new Bitmap(cam_width, cam_height,
                        PixelFormat.Format24bppRgb); // Create predictimage for prediction
                    resultsimage = Enumerable.Repeat<Bitmap>(new Bitmap(cam_width, cam_height, PixelFormat.Format24bppRgb), num_resultview).ToArray();

                    int i = 0;
                    // Each BGAPI2 Image wraps one buffer's memory in the raw Bayer format, and its
                    // index is stored in mImageKey under the buffer Id for copybuf.
                    foreach (BGAPI2.Buffer currBuffer in bufferList.Values)
                    {
                        if (mImage[i] != null)
                        {
                            mImage[i].Release(); // Release previous Image
                        }
                        mImage[i] = imgProcessor.CreateImage(
                            (uint)cam_width,
                            (uint)cam_height,
                            cam_pixelformat,
                            currBuffer.MemPtr,
                            currBuffer.MemSize); // Create BGAPI2 Image
                        mImageKey.Add(currBuffer.Id, i);
                        i++;
                    }
                }
                else if (cam_pixelformat.Contains("BGR") || cam_pixelformat.Contains("RGB"))
                { // Pixel Format RGB8, RGB8packed, BGR8, BGR8packed

                    // RGB8 and RGB8packed are switched on the camera to their BGR variants;
                    // cam_pixelformat keeps the old name, which still passes the RGB test in
                    // copybuf.
                    if (cam_pixelformat == "RGB8")
                    {
                        mDevice.RemoteNodeList["PixelFormat"].Value = "BGR8";
                        addlog("PixelFormat:Changed -> BGR8");
                    }
                    else if (cam_pixelformat == "RGB8packed")
                    {
                        mDevice.RemoteNodeList["PixelFormat"].Value = "BGR8packed";
                        addlog("PixelFormat:Changed -> BGR8packed");
                    }

                    image_datasize = (UInt32)(cam_width * cam_height * 3); // Bytes = 3 * number of pixels
                    currentimage = new Bitmap(cam_width, cam_height,
                        PixelFormat.Format24bppRgb); // Create currentimage for processing
                    predictimage = new Bitmap(cam_width, cam_height,
                        PixelFormat.Format24bppRgb); // Create predictimage for prediction
                    resultsimage = Enumerable.Repeat<Bitmap>(new Bitmap(cam_width, cam_height, PixelFormat.Format24bppRgb), num_resultview).ToArray();
                }
                else // other pixel format -> Mono8
                {
                    // Any other format is forced to Mono8, and cam_pixelformat follows it, so
                    // copybuf copies the frames and the palette block below runs.
                    mDevice.RemoteNodeList["PixelFormat"].Value = "Mono8";
                    cam_pixelformat = "Mono8";
                    image_datasize = (UInt32)(cam_width * cam_height); // Bytes = number of pixels
                    currentimage = new Bitmap(cam_width, cam_height,
                        PixelFormat.Format8bppIndexed); // Create currentimage for capturing
                    predictimage = new Bitmap(cam_width, cam_height,
                        PixelFormat.Format8bppIndexed); // Create predictimage for prediction
                    resultsimage = Enumerable.Repeat<Bitmap>(new Bitmap(cam_width, cam_height, PixelFormat.Format8bppIndexed), num_resultview).ToArray();
                }

                // Entry i of the palette becomes (i, i, i), so pixel value 0 is black, 255 white
                // and 128 mid gray.
                if (cam_pixelformat.Contains("Mono8"))
                {
                    // Create grayscale palette
                    image_pal = currentimage.Palette;
                    for (int i = 0; i < 256; i++) { image_pal.Entries[i] = Color.FromArgb(i, i, i); }

                    image_pal = predictimage.Palette;
                    for (int i = 0; i < 256; i++) { image_pal.Entries[i] = Color.FromArgb(i, i, i); }

                    for (int j = 0; j < resultsimage.Length; j++)
                    {
                        image_pal = resultsimage[j].Palette;
                        for (int i = 0; i < 256; i++) { image_pal.Entries[i] = Color.FromArgb(i, i, i); }
                    }
                }

                // Set size values of display
                mainPicbox = new Rectangle(0, 0, cam_width, cam_height);
                // The picture boxes are sized to the camera so full-size mode draws 1:1 and the
                // panels scroll over them.
                pictureBox_main.Width = cam_width;
                pictureBox_main.Height = cam_height;
                subPicbox = new Rectangle(0, 0, cam_width, cam_height);
                pictureBox_sub.Width = cam_width;
                pictureBox_sub.Height = cam_height;
                // resultPicbox_resized is allocated here and filled below; the resize handlers
                // later overwrite its slots.
                resultPicbox = Enumerable.Repeat<Rectangle>(new Rectangle(), num_resultview).ToArray();
                resultPicbox_resized = Enumerable.Repeat<Rectangle>(new Rectangle(), num_resultview).ToArray();
                for (int j = 0; j < resultsimage.Length; j++)
                {
                    resultPicbox[j] = new Rectangle(0, cam_height * j, cam_width, cam_height);
                }
                pictureBox_result.Width = cam_width;
                // The history box is num_resultview camera heights tall to hold the stacked
                // frames.
                pictureBox_result.Height = cam_height * num_resultview;

                // Set position values of resized displays
                flag_resize = true; // Set the flag of resizing display on
                // Capture starts in fitted mode; the rectangles follow the same rules as the
                // right-click handler.
                splitContainer5.Panel1.AutoScroll = false; // Prohibit scroll bar
                int xx = (int)(splitContainer5.Panel1.Height * ((double)cam_width / cam_height));
                int yy = (int)(splitContainer5.Panel1.Width * ((double)cam_height / cam_width));
                if ((splitContainer5.Panel1.Width > cam_width) && (splitContainer5.Panel1.Height > cam_height))
                {
                    mainPicbox_resized = new Rectangle(0, 0, cam_width, cam_height);
                }
                else if (splitContainer5.Panel1.Height > yy)
                {
                    mainPicbox_resized =
                        new Rectangle(0, 0, splitContainer5.Panel1.Width, yy);
                }
                else
                {
                    mainPicbox_resized =
                        new Rectangle(0, 0, xx, splitContainer5.Panel1.Height);
                }
                splitContainer5.Panel2.AutoScroll = false; // Prohibit scroll bar
                xx = (int)(splitContainer5.Panel2.Height * ((double)cam_width / cam_height));
                yy = (int)(splitContainer5.Panel2.Width * ((double)cam_height / cam_width));
                if ((splitContainer5.Panel2.Width > cam_width) && (splitContainer5.Panel2.Height > cam_height))
                {
                    subPicbox_resized = new Rectangle(0, 0, cam_width, cam_height);
                }
                else if (splitContainer5.Panel2.Height > yy)
                {
                    subPicbox_resized =
                        new Rectangle(0, 0, splitContainer5.Panel2.Width, yy);
                }
                else
                {
                    subPicbox_resized =
                        new Rectangle(0, 0, xx, splitContainer5.Panel2.Height);
                }
                splitContainer3.Panel2.AutoScroll = false; // Prohibit scroll bar
                xx = (int)(splitContainer3.Panel2.Height * ((double)cam_width / cam_height));
                yy = (int)(splitContainer3.Panel2.Width * ((double)cam_height / cam_width));
                if ((splitContainer3.Panel2.Width > cam_width) && (splitContainer3.Panel2.Height > cam_height * num_resultview))
                {
                    for (int j = 0; j < resultsimage.Length; j++)
                    {
                        resultPicbox_resized[j] = new Rectangle(0, cam_height * j, cam_width, cam_height);
                    }
                }
                else if (splitContainer3.Panel2.Height > yy * num_resultview)
                {
                    for (int j = 0; j < resultsimage.Length; j++)
                    {
                        resultPicbox_resized[j] = new Rectangle(0, yy * j, splitContainer3.Panel2.Width, yy);
                    }
                }
                else
                {
                    for (int j = 0; j < resultsimage.Length; j++)
                    {
                        resultPicbox_resized[j] =
                            new Rectangle(0, splitContainer3.Panel2.Height / num_resultview * j, xx / num_resultview, splitContainer3.Panel2.Height / num_resultview);
                    }
                }
                label_resized.Text = "[Resize:On]";
                addlog("Camera_ImageSize X:" + cam_width + " Y:" + cam_height);
                addlog("Camera_PixelFormat: " + cam_pixelformat);
            }
            catch (BGAPI2.Exceptions.IException ex)
            {
                addlog("ErrorType:" + ex.GetType());
                addlog("ErrorException:" + ex.GetErrorDescription());
                addlog("in function:" + ex.GetFunctionName());
                addlog("Error:create_currentbitmap");
            }
        }

        // Function triggermode button clicked
        private void button_triggermode_Click(object sender, EventArgs e)
        {
            try
            {
                // Toggles from the camera's current TriggerMode value, so the button text follows
                // the device rather than a local flag.
                if (mDevice.RemoteNodeList["TriggerMode"].Value.ToString() == "Off")
                {
                    mDevice.RemoteNodeList["TriggerMode"].Value = "On";
                    button_triggermode.Text = "TriggerMode:On";
                }
                else
                {
                    mDevice.RemoteNodeList["TriggerMode"].Value = "Off";
                    button_triggermode.Text = "TriggerMode:Off";
                }
            }
            catch (BGAPI2.Exceptions.IException ex)
            {
                addlog("ErrorType:" + ex.GetType());
                addlog("ErrorException:" + ex.GetErrorDescription());
                addlog("in function:" + ex.GetFunctionName());
                addlog("Error:button_triggermode_Click");
            }
        }

        // Function sendtrigger button clicked
        private void button_sendtrigger_Click(object sender, EventArgs e)
        {
            try
            {
                // GigE triggers go out as an action command from the camera's system using the
                // keys set in change_Features; USB3 uses the camera's software trigger node.
                if (mDevice.TLType == "GEV") // GigE case uses Device and System On that camera
                {
                    mSystem[systemnumber_gige].NodeList["ActionCommandWrite"].Execute();
                }
                else // USB3 case uses only Device
                {
                    mDevice.RemoteNodeList["TriggerSoftware"].Execute();
                }
            }
            catch (BGAPI2.Exceptions.IException ex)
            {
                addlog("ErrorType:" + ex.GetType());
                addlog("ErrorException:" + ex.GetErrorDescription());
                addlog("in function:" + ex.GetFunctionName());
                addlog("Error:button_sendtrigger_Click");
            }
        }

        // Function whitebalance button clicked
        private void button_whitebalance_Click(object sender, EventArgs e)
        {
            try
            {
                // Runs one automatic white balance, but only when the camera offers the Once
                // value.
                if (mDevice.RemoteNodeList["BalanceWhiteAuto"].EnumNodeList["Once"].IsAvailable)
                {
                    // Balance white auto -> one push
                    mDevice.RemoteNodeList["BalanceWhiteAuto"].Value = "Once";
                    addlog("White Balance was adjusted.");

                }
            }
            catch (BGAPI2.Exceptions.IException ex)
            {
                addlog("ErrorType:" + ex.GetType());
                addlog("ErrorException:" + ex.GetErrorDescription());
                addlog("in function:" + ex.GetFunctionName());
                addlog("Error:button_whitebalance_Click");
            }
        }

        // Function changed exposure numeric value
        private void numericUpDown_exposure_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // 0 means auto: when ExposureAuto exists it is set to Continuous with a 64000 cap
                // and the box is kept at 0.
                if (((NumericUpDown)sender).Value == 0 && mDevice.RemoteNodeList.GetNodePresent("ExposureAuto"))
                {
                    mDevice.RemoteNodeList["ExposureAuto"].Value = "Continuous";
                    mDevice.RemoteNodeList["ExposureAutoMaxValue"].Value = 64000L;
                    addlog("AutoExposure:On");
                    ((NumericUpDown)sender).Value = 0;
                }
                else
                {
                    // Any other value turns auto off and writes the value clamped to the node's
                    // range; with a Min of 20, entering 10 writes 20. Showing the accepted value
                    // raises this handler again, which writes the same value and stops.
                    if (mDevice.RemoteNodeList.GetNodePresent("ExposureAuto"))
                    {
                        mDevice.RemoteNodeList["ExposureAuto"].Value = "Off";
                    }

                    // Check the range of value
                    if (((NumericUpDown)sender).Value < (long)mDevice.RemoteNodeList["ExposureTime"].Min && ((NumericUpDown)sender).Value != 0) { mDevice.RemoteNodeList["ExposureTime"].Value = mDevice.RemoteNodeList["ExposureTime"].Min; }
                    else if (((NumericUpDown)sender).Value > (long)mDevice.RemoteNodeList["ExposureTime"].Max) { mDevice.RemoteNodeList["ExposureTime"].Value = mDevice.RemoteNodeList["ExposureTime"].Max; }
                    else { mDevice.RemoteNodeList["ExposureTime"].Value = (double)((NumericUpDown)sender).Value; }

                    ((NumericUpDown)sender).Value = (long)mDevice.RemoteNodeList["ExposureTime"].Value;
                    addlog("Exposure:" + ((NumericUpDown)sender).Value.ToString());
                }
            }
            catch (BGAPI2.Exceptions.IException ex)
            {
                addlog("ErrorType:" + ex.GetType());
                addlog("ErrorException:" + ex.GetErrorDescription());
                addlog("in function:" + ex.GetFunctionName());
                addlog("Error:numericUpDown_exposure_ValueChanged");
            }
        }

        // Function changed gain numeric value
        private void numericUpDown_gain_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Gain 0 means auto: GainAuto becomes Continuous, capped at the largest value its
                // cap node allows.
                if (((NumericUpDown)sender).Value == 0 && mDevice.RemoteNodeList.GetNodePresent("GainAuto"))
                {
                    mDevice.RemoteNodeList["GainAuto"].Value = "Continuous";
                    mDevice.RemoteNodeList["GainAutoMaxValue"].Value = mDevice.RemoteNodeList["GainAutoMaxValue"].Max;
                    addlog("AutoGain:On");
                    ((NumericUpDown)sender).Value = 0;
                }
                else
                {
                    // A nonzero gain turns auto off, is clamped to the node's range and is shown
                    // as the accepted value rounded to two places, so 3.456 appears as 3.46.
                    if (mDevice.RemoteNodeList.GetNodePresent("GainAuto"))
                    {
                        mDevice.RemoteNodeList["GainAuto"].Value = "Off";
                    }

                    // Check the range of values
                    if (((NumericUpDown)sender).Value < (long)mDevice.RemoteNodeList["Gain"].Min && ((NumericUpDown)sender).Value != 0) { mDevice.RemoteNodeList["Gain"].Value = mDevice.RemoteNodeList["Gain"].Min; }
                    else if (((NumericUpDown)sender).Value > (long)mDevice.RemoteNodeList["Gain"].Max) { mDevice.RemoteNodeList["Gain"].Value = mDevice.RemoteNodeList["Gain"].Max; }
                    else { mDevice.RemoteNodeList["Gain"].Value = (double)((NumericUpDown)sender).Value; }

                    ((NumericUpDown)sender).Value = (decimal)Math.Round((double)mDevice.RemoteNodeList["Gain"].Value, 2, MidpointRounding.AwayFromZero);
                    addlog("Gain:" + ((NumericUpDown)sender).Value.ToString());
                }
            }
            catch (BGAPI2.Exceptions.IException ex)
            {
                addlog("ErrorType:" + ex.GetType());
                addlog("ErrorException:" + ex.GetErrorDescription());
                addlog("in function:" + ex.GetFunctionName());
                addlog("Error:numericUpDown_gain_ValueChanged");
            }
        }

        // Function changed acquisition framerate checkbox
        private void checkBox_framerate_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Enabling writes the spin box value so the camera matches what is displayed;
                // disabling turns the node off and locks the spin box.
                if (checkBox_framerate.Checked)
                {
                    mDevice.RemoteNodeList["AcquisitionFrameRateEnable"].Value = true;
                    mDevice.RemoteNodeList["AcquisitionFrameRate"].Value = (double)numericUpDown_framerate.Value;
                    checkBox_framerate.Text = "On";
                    numericUpDown_framerate.Enabled = true;
                }
                else
                {
                    mDevice.RemoteNodeList["AcquisitionFrameRateEnable"].Value = false;
                    checkBox_framerate.Text = "Off";
                    numericUpDown_framerate.Enabled = false;
                }
            }
            catch (BGAPI2.Exceptions.IException ex)
            {
                addlog("ErrorType:" + ex.GetType());
                addlog("ErrorException:" + ex.GetErrorDescription());
                addlog("in function:" + ex.GetFunctionName());
                addlog("Error:checkBox_framerate_CheckedChanged");
            }
        }

        // Function changed acquisition numeric value
        private void numericUpDown_framerate_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Writes only when the frame-rate node is writeable; otherwise the box keeps the
                // typed value.
                if (mDevice.RemoteNodeList["AcquisitionFrameRate"].IsWriteable)
                {
                    // Check range of values
                    if (((NumericUpDown)sender).Value < (long)mDevice.RemoteNodeList["AcquisitionFrameRate"].Min)
                    {
                        // Values outside the node's range are replaced by Min or Max; the (long)
                        // casts truncate the bounds, so a Min of 1.5 compares as 1.
                        mDevice.RemoteNodeList["AcquisitionFrameRate"].Value = mDevice.RemoteNodeList["AcquisitionFrameRate"].Min;
                    }
                    else if (((NumericUpDown)sender).Value > (long)mDevice.RemoteNodeList["AcquisitionFrameRate"].Max)
                    {
                        mDevice.RemoteNodeList["AcquisitionFrameRate"].Value = mDevice.RemoteNodeList["AcquisitionFrameRate"].Max;
                    }
                    else { mDevice.RemoteNodeList["AcquisitionFrameRate"].Value = (double)((NumericUpDown)sender).Value; }
                    ((NumericUpDown)sender).Value = (decimal)Math.Round((double)mDevice.RemoteNodeList["AcquisitionFrameRate"].Value, 2, MidpointRounding.AwayFromZero);
                }
            }
            catch (BGAPI2.Exceptions.IException ex)
            {
                addlog("ErrorType:" + ex.GetType());
                addlog("ErrorException:" + ex.GetErrorDescription());
                addlog("in function:" + ex.GetFunctionName());
                addlog("Error:numericUpDown_framerate_ValueChanged");
            }
        }

        // Function changed lut gamma checkbox
        private void checkBox_gamma_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // Enabling the LUT writes the spin box gamma so the camera matches the display;
                // disabling turns the LUT off and locks the spin box.
                if (checkBox_gamma.Checked)
                {
                    mDevice.RemoteNodeList["LUTEnable"].Value = true;
                    mDevice.RemoteNodeList["Gamma"].Value = (double)numericUpDown_gamma.Value;
                    checkBox_gamma.Text = "On";
                    numericUpDown_gamma.Enabled = true;
                }
                else
                {
                    mDevice.RemoteNodeList["LUTEnable"].Value = false;
                    checkBox_gamma.Text = "Off";
                    numericUpDown_gamma.Enabled = false;
                }
            }
            catch (BGAPI2.Exceptions.IException ex)
            {
                addlog("ErrorType:" + ex.GetType());
                addlog("ErrorException:" + ex.GetErrorDescription());
                addlog("in function:" + ex.GetFunctionName());
                addlog("Error:checkBox_gamma_CheckedChanged");
            }
        }

        // Function changed lut gamma numeric value
        private void numericUpDown_gamma_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Same clamp-and-read-back pattern as the frame-rate handler, applied to Gamma.
                if (mDevice.RemoteNodeList["Gamma"].IsWriteable)
                {
                    // Check range of values
                    if (((NumericUpDown)sender).Value < (long)mDevice.RemoteNodeList["Gamma"].Min)
                    {
                        mDevice.RemoteNodeList["Gamma"].Value = mDevice.RemoteNodeList["Gamma"].Min;
                    }
                    else if (((NumericUpDown)sender).Value > (long)mDevice.RemoteNodeList["Gamma"].Max)
                    {
                        mDevice.RemoteNodeList["Gamma"].Value = mDevice.RemoteNodeList["Gamma"].Max;
                    }
                    else { mDevice.RemoteNodeList["Gamma"].Value = (double)((NumericUpDown)sender).Value; }
                    ((NumericUpDown)sender).Value = (decimal)Math.Round((double)mDevice.RemoteNodeList["Gamma"].Value, 2, MidpointRounding.AwayFromZero);
                }
            }
            catch (BGAPI2.Exceptions.IException ex)
            {
                addlog("ErrorType:" + ex.GetType());
                addlog("ErrorException:" + ex.GetErrorDescription());
                addlog("in function:" + ex.GetFunctionName());
                addlog("Error:textBox_gamma_KeyDown");
            }
        }

        // Function load AI button clicked
        private void button_modelload_Click(object sender, EventArgs e)
        {
            // An existing session is disposed and a fresh predictor created, so loading another
            // model replaces the previous one.
            if (predict.CheckSession()) { predict.Dispose(); predict = new Dravator.Predictor(); }

            // filepaths holds paths in combo order, so the selected index picks the full path.
            string aimodelname = filepaths.ElementAt(comboBox_modelpath.SelectedIndex);
            // Only names containing ditox are loaded; a .ditir file is listed but refused with a
            // log line.
            if (Path.GetFileName(aimodelname).Contains("ditox"))
            {
                predict.LoadModel(aimodelname, true, 0);
                // CheckSession tells whether the load succeeded; on failure the predictor is
                // replaced by a new empty one.
                if (predict.CheckSession())
                {
                    predict.GetModelInfo(out modelInfo);

                    label_modelinfo.Text = modelInfo.ModelType.ToString();
                    addlog("");
                    addlog("DravaTor Predicter Opened");
                    addlog("Model Type: " + modelInfo.ModelType.ToString());
                    addlog("Model Status: " + modelInfo.ModelStatus.ToString());
                    addlog("Project Name: " + modelInfo.ProjectName.ToString());
                    addlog("Task Name: " + modelInfo.TaskName.ToString());
                    // Category data from the previous model is cleared before refilling.
                    comboBox_classthreshold.Items.Clear();
                    classlist.Clear();
                    categorylist.Clear();
                    categoryfontlist.Clear();
                    // Only classification and the two detection types get per-category thresholds
                    // and a target; anomaly and segmentation leave these controls disabled.
                    if (modelInfo.ModelType == Dravator.Predictor.ModelType.Classification || modelInfo.ModelType == Dravator.Predictor.ModelType.ObjectDetection || modelInfo.ModelType == Dravator.Predictor.ModelType.OrientedObjectDetection)
                    {
                        numericUpDown_classthresholdvalue.Enabled = true;
                        comboBox_classthreshold.Enabled = true;
                        Dravator.Predictor.AisvCategoryInfo categoryinfo;
                        predict.GetCategoryInfo(out categoryinfo);
                        // Category index i keys categorylist and categoryfontlist and equals the
                        // combo item index, which classthresholdvalue_ValueChanged passes to
                        // SetCategoryThreshold.
                        for (int i = 0; i < categoryinfo.Size; i++)
                        {
                            // Dictionary.Add throws if two categories share a name.
                            classlist.Add(categoryinfo.CategoryList[i].Name, categoryinfo.CategoryList[i].Threshold);
                            categorylist.Add(i, categoryinfo.CategoryList[i].Name);
                            categoryfontlist.Add(i, categoryinfo.CategoryList[i].Color);
                            comboBox_classthreshold.Items.Add(categoryinfo.CategoryList[i].Name);
                        }
                        // Selecting index 0 raises the combo's change handlers, which already fill
                        // the spin box and target from classlist.
                        comboBox_classthreshold.SelectedIndex = 0;
                        // The spin box holds the first category's threshold in a 0 to 1 range with
                        // two decimals; setting it raises classthresholdvalue_ValueChanged, which
                        // sends the same value back to the predictor.
                        numericUpDown_classthresholdvalue.Value = (decimal)classlist[categoryinfo.CategoryList[0].Name];
                        target = comboBox_classthreshold.Text;
                    }
                    else
                    {
                        numericUpDown_classthresholdvalue.Enabled = false;
                        comboBox_classthreshold.Enabled = false;
                    }
                }
                else
                {
                    predict.Dispose();
                    predict = new Dravator.Predictor();
                    addlog("Error: Faild DravaTor Predicter Loading");
                }
            }
            else
            {
                addlog("Please select *.ditox file");
            }
        }

        // Function changed class threshold numeric value
        private void classthresholdvalue_ValueChanged(object sender, EventArgs e)
        {
            // The combo index is the category index because the combo was filled in category
            // order; classlist keeps the same value for later reselection.
            predict.SetCategoryThreshold(comboBox_classthreshold.SelectedIndex, (float)numericUpDown_classthresholdvalue.Value);
            classlist[comboBox_classthreshold.Text] = (float)numericUpDown_classthresholdvalue.Value;
        }

        // Function changed class threshold name
        private void comboBox_classthreshold_TextChanged(object sender, EventArgs e)
        {
            // Text that is not a category name, such as the empty text while items are cleared, is
            // ignored.
            if (!classlist.ContainsKey(comboBox_classthreshold.Text)) { return; }
            // Setting the spin box raises classthresholdvalue_ValueChanged, which resends this
            // category's stored threshold to the predictor.
            numericUpDown_classthresholdvalue.Value = (decimal)classlist[comboBox_classthreshold.Text];
            // The selected category becomes the name whose appearance adds frames to the history.
            target = comboBox_classthreshold.Text;
        }

        private void comboBox_classthreshold_MouseWheel(object sender, MouseEventArgs e)
        {
            // Marking the wheel event handled stops the wheel from changing the selected category
            // while the pointer is over the combo.
            var hme = e as HandledMouseEventArgs;
            hme.Handled = true;
        }
    }
}
