/*
 * A Windows Forms inspection screen. Camera frames reach sink_FrameQueued through a frame-queue
 * sink, and a Task.Run thread takes the mean of the contrast-stretched blue channel over the
 * central 5x5 patch. Only frames whose mean is above 75 go to copybuf, which converts the frame
 * and calls predictbuf to time the prediction, render a visualisation and update the judgement
 * label and result picture through BeginInvoke. Three ReaderWriterLockSlim locks, entered with a 1
 * ms try, and the imagelock flag drop frames rather than queue them. Model files found at load
 * fill the model list, and the class combo box and numeric box set the target class and the
 * per-class thresholds.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Linq;

using System.Runtime.InteropServices;
using TIS.Imaging;
using Dravator;
using System.Windows.Forms;

using OpenCvSharp;
using OpenCvSharp.Extensions;

namespace ic35_capture_cs
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Model file paths found in Form1_Load, in the same order as the comboBox_modelpath items,
        /// so readAIModel can index this list with the combo box's SelectedIndex.
        /// </summary>
        IEnumerable<string> filepaths;
        private System.Threading.CancellationTokenSource cancellationTokenSource;
        private OverlayBitmap _ob = null;

        /// <summary>
        /// Native high-resolution tick counter; predictbuf reads it before and after Predict to
        /// measure the prediction time.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(ref ulong lpPerformanceCount);
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(ref ulong lpFrequency);
        /// <summary>
        /// Ticks per second, filled once in Form1_Load; predictbuf divides the tick difference by
        /// it to get milliseconds.
        /// </summary>
        private ulong timefrequencyCounter = 0;

        /// <summary>
        /// Replaced by a new instance whenever a model is reloaded or fails to load, so other code
        /// must read this field each time rather than keep a reference.
        /// </summary>
        private Predictor predict = new Predictor();
        private Predictor.AisvModelInfo modelInfo = new Predictor.AisvModelInfo();
        /// <summary>
        /// Written by predictbuf while predictLock is held, then read in the result branches under
        /// resultLock after predictLock has been released.
        /// </summary>
        private Predictor.AisvPredictInfo predictInfo = new Predictor.AisvPredictInfo();
        /// <summary>
        /// Maps a class name to its threshold. Keys are names, so the combo box handler's lookup
        /// needs the combo text to be a loaded class name, and Dictionary.Add throws if a model
        /// reports the same name twice.
        /// </summary>
        private Dictionary<string, float> classlist = new Dictionary<string, float>();
        private Dictionary<int, string> categorylist = new Dictionary<int, string>();
        private Dictionary<int, Color> categoryfontlist = new Dictionary<int, Color>();
        /// <summary>
        /// Class name picked in comboBox_classthreshold; a result that contains it sets
        /// flag_detect, and in most model types it also pushes the visualisation into resultsimage.
        /// </summary>
        private string target = "";
        /// <summary>
        /// Text that addresult puts on label_Judgement; only the classification branch of
        /// predictbuf assigns it.
        /// </summary>
        private string string_Judgement = "";
        private Predictor.AisvImage aisimage_source = new Predictor.AisvImage();
        private Predictor.AisvImage aisimage_result = new Predictor.AisvImage();
        private int num_buffer = 30;

        // CamInfo
        private ArrayList list_cam = new ArrayList();
        /// <summary>
        /// Used in sink_FrameQueued to size the placeholder bitmaps that fill resultsimage.
        /// </summary>
        private int cam_width = 1;
        private int cam_height = 1;
        private string cam_pixelformat = "";
        private double cam_timestamptickfrequency = 0;
        private string cam_PnPstatus = "";
        /// <summary>
        /// Bitmap wrap of the frame now being judged; copybuf disposes the previous one before
        /// storing the next, and predictbuf saves a clone of it.
        /// </summary>
        private Bitmap currentimage = null;
        /// <summary>
        /// Visualisation bitmap built by predictbuf; the UI thread shows a clone of it so this
        /// field can be replaced by the next frame.
        /// </summary>
        private Bitmap predictimage = null;
        /// <summary>
        /// Rolling list of detection images, oldest at index 0 and newest at index num_resultview -
        /// 1.
        /// </summary>
        private Bitmap[] resultsimage = null;
        ColorPalette image_pal = null;
        uint image_datasize = 0;
        Rectangle mainPicbox = new Rectangle();
        Rectangle mainPicbox_resized = new Rectangle();
        Rectangle subPicbox = new Rectangle();
        Rectangle subPicbox_resized = new Rectangle();
        Rectangle[] resultPicbox = null;
        Rectangle[] resultPicbox_resized = null;
        /// <summary>
        /// Length given to resultsimage and the index of its newest slot in the shift loops.
        /// </summary>
        private int num_resultview = 3;
        private int systemnumber_gige = 0;
        private ulong counter_lastframe = 0;
        

        /// <summary>
        /// flag_detect works as an edge trigger: it becomes true on the first frame that contains
        /// the target and false on the first frame without it, so only the first frame of a run is
        /// pushed into resultsimage.
        /// </summary>
        private bool flag_paintmain = false;
        private bool flag_resize = false;
        private bool flag_detect = false;
        /// <summary>
        /// Set when the form starts closing; sink_FrameQueued, copybuf and predictbuf test it first
        /// and return at once.
        /// </summary>
        private bool flag_closing = false;
        /// <summary>
        /// rwLock covers one frame's copy and prediction, predictLock covers Predict and its
        /// visualisation, and resultLock covers the handling of the result. Worker threads enter
        /// all three with TryEnterWriteLock(1), so a busy lock makes the frame skip that stage
        /// instead of waiting.
        /// </summary>
        private System.Threading.ReaderWriterLockSlim rwLock = new System.Threading.ReaderWriterLockSlim();
        private System.Threading.ReaderWriterLockSlim predictLock = new System.Threading.ReaderWriterLockSlim();
        private System.Threading.ReaderWriterLockSlim resultLock = new System.Threading.ReaderWriterLockSlim();

        // SaveImage
        private long counter_save = 0;

        // Lock
        private bool imagelock = false;
        /// <summary>
        /// The token source made here is cancelled in Form1_FormClosing.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            cancellationTokenSource = new System.Threading.CancellationTokenSource();
        }

        private void closeforms()
        {
            // Form.Close must run on the UI thread, so a call from a worker thread is posted with
            // BeginInvoke and returns without waiting.
            if (this.InvokeRequired)
            {
                // Invoke is called from another thread
                this.BeginInvoke(new Action(closeformsInternal));
            }
            else
            {
                // Invoke is called from the UI thread
                closeformsInternal();
            }
        }
        private void closeformsInternal()
        {
            Close();
        }

        /// <summary>
        /// A call from a worker thread re-posts itself onto the UI thread with BeginInvoke, so
        /// worker threads are not blocked by logging.
        /// </summary>
        private void addlog(string str)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new Action(() => addlog(str)));
            }
        }

        /// <summary>
        /// The label text comes from string_Judgement, not from str, so the label shows the last
        /// classification result stored there, whatever str holds.
        /// </summary>
        private void addresult(string str)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new Action(() => addresult(str)));
            }
            else
            {
                // Any judgement containing "OK" is shown green and anything else red; for example
                // "NG [97.54%]" is red, and so is an empty judgement.
                if(string_Judgement.Contains("OK"))
                {
                    label_Judgement.ForeColor = Color.Green;
                }
                else
                {
                    label_Judgement.ForeColor = Color.Red;
                }
                label_Judgement.Text = string_Judgement;
            }
        }
        /// <summary>
        /// Sorts saved frames into folders by judgement. For example, the name "Ok" with
        /// probability "97.54" goes to the OK folder as
        /// Image_OK_97.54_&lt;counter&gt;_&lt;timestamp&gt;.bmp.
        /// </summary>
        private void SaveImageBasedOnJudgement(Bitmap saveImage, string judgement, string probability)
        {
            string baseDirectory = "D:\\ImageResults";

            string judgementDirectory;
            // The match ignores case, so "ok", "OK" and "Ok" all go to OK, and any other class
            // name goes to the unknown folder.
            switch (judgement.ToLower())
            {
                case "ok":
                    judgementDirectory = "OK";
                    break;
                case "ng":
                    judgementDirectory = "NG";
                    break;
                default:
                    judgementDirectory = "unknown";
                    break;
            }
            string saveDirectory = System.IO.Path.Combine(baseDirectory, judgementDirectory);

            // Directory.CreateDirectory also creates missing parent folders, so the base folder
            // need not exist beforehand.
            if (!Directory.Exists(saveDirectory))
            {
                Directory.CreateDirectory(saveDirectory);
            }

            counter_save++;
            string fileName = $"Image_{judgementDirectory}_{probability}_{counter_save}_{DateTime.Now:yyyyMMdd_HHmmssfff}.bmp";
            string fullPath = System.IO.Path.Combine(saveDirectory, fileName);

            // A GDI+ or IO failure here throws into predictbuf, where the finally blocks of
            // predictbuf and copybuf still release resultLock, rwLock and imagelock.
            saveImage.Save(fullPath, ImageFormat.Bmp);

            // 保存後の情報をログに記録
            addlog($"Image saved to: {fullPath}");
        }

        /// <summary>
        /// Runs on the Task.Run thread, called from copybuf while rwLock is held and imagelock is
        /// set, and works on aisimage_source as copybuf stored it.
        /// </summary>
        private void predictbuf()
        {
            if (flag_closing == true) return;

            // Waits at most 1 ms for the lock; if another prediction holds it, this frame gets no
            // prediction and the method returns with no result update.
            if (predictLock.TryEnterWriteLock(1))
            {
                ulong counter_start_processing = 0;
                ulong counter_end_processing = 0;
                try
                {
                    // Only Predict lies between the two counter reads, so visualising and
                    // converting the image are not part of the time shown.
                    QueryPerformanceCounter(ref counter_start_processing);

                    predictInfo = predict.Predict(aisimage_source);

                    QueryPerformanceCounter(ref counter_end_processing);
                    aisimage_result = predict.VisualizeResult(aisimage_source, predictInfo, true);
                    predictimage = predict.ConvertImageToBitmap(aisimage_result);
                }
                catch (OperationCanceledException)
                {
                    // A cancelled prediction returns without touching the results; the finally
                    // block still releases predictLock.
                    return;
                }
                finally
                {
                    if (predictLock.IsWriteLockHeld)
                    {
                        predictLock.ExitWriteLock();
                    }
                }

                // Integer arithmetic truncates. For example, a difference of 253,000 ticks at
                // 10,000,000 ticks per second gives 253,000 * 1000 / 10,000,000 = 25 ms.
                ulong processingtime = (counter_end_processing - counter_start_processing) * 1000 / timefrequencyCounter;
                // The label belongs to the UI thread and this method runs on a worker thread, so
                // the update is posted with BeginInvoke.
                this.BeginInvoke(new Action(() => 
                {
                    label_predicttime.Text = "Predict processing time: " + processingtime.ToString() + " ms";
                }));


                // If the previous frame's result is still being handled, this frame's result is
                // dropped after 1 ms.
                if (resultLock.TryEnterWriteLock(1))
                {
                    try
                    {
                        // Each model type has its own branch that logs its result and checks for
                        // the target; the classification branch alone also sets the judgement
                        // text, shows the picture and saves images.
                        if (modelInfo.ModelType == Predictor.ModelType.AnomalyDetection)
                        {
                            // This branch does not assign string_Judgement, so the label keeps its
                            // previous text.
                            addresult("[Anomaly] Result:" + predictInfo.anomalydetectionInfo.Name + " [" + Math.Round(predictInfo.anomalydetectionInfo.Score, 2, MidpointRounding.AwayFromZero).ToString() + "%]");
                            if (predictInfo.anomalydetectionInfo.Name == target)
                            {
                                if (flag_detect == false)
                                {
                                    // Shifts the history one slot toward the start and puts the
                                    // new image last; with three slots [a, b, c] becomes [b, c,
                                    // new].
                                    for (int i = 0; i < resultsimage.Length; i++)
                                    {
                                        if (i != num_resultview - 1)
                                        {
                                            resultsimage[i] = resultsimage[i + 1];
                                        }
                                        else
                                        {
                                            resultsimage[i] = predictimage;
                                        }
                                    }
                                    flag_detect = true;
                                }
                            }
                            else
                            {
                                flag_detect = false;
                            }
                        }
                        else if (modelInfo.ModelType == Predictor.ModelType.Classification)
                        {
                            // Prob is rounded to two decimals with midpoints away from zero, so a
                            // Prob of 97.536 for class "OK" gives "OK [97.54%]".
                            string_Judgement = predictInfo.classificationInfo.Name + " [" + Math.Round(predictInfo.classificationInfo.Prob, 2, MidpointRounding.AwayFromZero).ToString() + "%]";
                            addresult("[Classification] Result:" + predictInfo.classificationInfo.Name + " [" + Math.Round(predictInfo.classificationInfo.Prob, 2, MidpointRounding.AwayFromZero).ToString() + "%]");
                            // On the UI thread the picture box gets its own clone of predictimage,
                            // and the clone shown before is disposed only after it has been
                            // replaced.
                            this.BeginInvoke(new Action(() =>
                            {
                                if (predictimage != null)
                                {
                                    Image shownimage = pictureBox_result.Image;
                                    pictureBox_result.Image = (Image)predictimage.Clone();
                                    shownimage?.Dispose(); // the clone shown before
                                }
                            }));

                            // imagelock is true for as long as copybuf's call is running, so when
                            // the checkbox is ticked, every classification reached from copybuf
                            // saves a clone of the raw frame, not of the visualisation.
                            if (check_saveimage.Checked && imagelock)
                                SaveImageBasedOnJudgement((Bitmap)currentimage.Clone(), predictInfo.classificationInfo.Name, Math.Round(predictInfo.classificationInfo.Prob, 2, MidpointRounding.AwayFromZero).ToString());

                            // For classification only flag_detect changes; resultsimage is left as
                            // it is.
                            if (predictInfo.classificationInfo.Name == target)
                            {
                                if (flag_detect == false)
                                {
                                    flag_detect = true;
                                }

                            }
                            else
                            {
                                flag_detect = false;
                            }
                        }
                        else if (modelInfo.ModelType == Predictor.ModelType.ObjectDetection)
                        {
                            // Logs the number of detections and one line per box, with probability
                            // rounded to two decimals and coordinates rounded to whole pixels.
                            addresult("[ObjectDetection] Detected items:" + predictInfo.objectdetectionInfo.Size.ToString());
                            foreach (Predictor.ObjectDetectionItem item in predictInfo.objectdetectionInfo.ResultList)
                            {
                                addresult("[" + item.Name + "] [Prob=" + Math.Round(item.Prob, 2, MidpointRounding.AwayFromZero).ToString() + "] [X=" + Math.Round(item.TopLeftX).ToString() + ",Y=" + Math.Round(item.TopLeftY).ToString() + "] [Width=" + Math.Round(item.Width).ToString() + ",Height=" + Math.Round(item.Height).ToString() + "]");
                            }

                            // A detection run starts when any box carries the target name and ends
                            // on the first frame where none does.
                            if (predictInfo.objectdetectionInfo.ResultList.Any(res => res.Name == target))
                            {
                                if (flag_detect == false)
                                {
                                    for (int i = 0; i < resultsimage.Length; i++)
                                    {
                                        if (i != num_resultview - 1)
                                        {
                                            resultsimage[i] = resultsimage[i + 1];
                                        }
                                        else
                                        {
                                            resultsimage[i] = predictimage;
                                        }
                                    }
                                    flag_detect = true;
                                }
                            }
                            else
                            {
                                flag_detect = false;
                            }
                        }
                        else if(modelInfo.ModelType == Predictor.ModelType.OrientedObjectDetection)
                        {
                            // Same flow as object detection, with boxes given by centre, size and
                            // angle.
                            addresult("[OrientedObjectDetection] Detected items:" + predictInfo.orientedobjectdetectionInfo.Size.ToString());
                            foreach (Predictor.OrientedObjectDetectionItem item in predictInfo.orientedobjectdetectionInfo.ResultList)
                            {
                                addresult("[" + item.Name + "] [Prob=" + Math.Round(item.Prob, 2, MidpointRounding.AwayFromZero).ToString() + "] [CenterX=" + Math.Round(item.CenterX).ToString() + ",CenterY=" + Math.Round(item.CenterY).ToString() + "] [Width=" + Math.Round(item.Width).ToString()  + ",Height=" + Math.Round(item.Height).ToString() + "] [Angle=" + item.Angle + "]");
                            }
                            // The history is updated only on the first frame of a run that
                            // contains the target.
                            if (predictInfo.orientedobjectdetectionInfo.ResultList.Any(res => res.Name == target))
                            {
                                if (flag_detect == false)
                                {
                                    for (int i = 0; i < resultsimage.Length; i++)
                                    {
                                        if (i != num_resultview - 1)
                                        {
                                            resultsimage[i] = resultsimage[i + 1];
                                        }
                                        else
                                        {
                                            resultsimage[i] = predictimage;
                                        }
                                    }
                                    flag_detect = true;
                                }
                            }
                            else
                            {
                                flag_detect = false;
                            }
                        }
                        else if (modelInfo.ModelType == Predictor.ModelType.Segmentation)
                        {
                            // Logs each category the segmentation result reports, with its
                            // threshold.
                            addresult("[Segmentation] Detected items:" + predictInfo.segmentationInfo.CategorySize.ToString());
                            foreach (Predictor.AisvCategoryItem item in predictInfo.segmentationInfo.CategoryList)
                            {
                                addresult("[" + item.Name + "] [Threshold=" + item.Threshold + "]");
                            }

                            // The target counts as found when it appears among the reported
                            // categories; the history then updates as in the other branches.
                            if(predictInfo.segmentationInfo.CategoryList.Any(res => res.Name == target))
                            {
                                if(flag_detect == false)
                                {
                                    for (int i = 0; i < resultsimage.Length; i++)
                                    {
                                        if (i != num_resultview - 1)
                                        {
                                            resultsimage[i] = resultsimage[i + 1];
                                        }
                                        else
                                        {
                                            resultsimage[i] = predictimage;
                                        }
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

        /// <summary>
        /// Called from the sink's worker task only for frames that passed the brightness check; it
        /// stores the frame and runs the prediction while holding rwLock.
        /// </summary>
        private void copybuf(IFrameQueueBuffer buffer)
        {
            if (flag_closing == true) return;
            // imagelock is set when a frame is taken and cleared when its prediction has finished,
            // so while it is set, new frames are dropped here.
            if (imagelock == true) return;

            // During closing the UI thread holds rwLock, so this 1 ms try fails and the frame is
            // skipped.
            if (rwLock.TryEnterWriteLock(1))
            {
                try
                {
                    // Each accepted frame replaces the previous wrap, which is disposed first so
                    // only one wrap is kept.
                    currentimage?.Dispose(); // the previous frame's wrap
                    currentimage = buffer.CreateBitmapWrap();
                    imagelock = true;
                    // A second wrap is made only for conversion into the predictor's image type
                    // and is disposed by the using block as soon as that is done.
                    using (Bitmap wrap = buffer.CreateBitmapWrap()) aisimage_source = predict.ConvertBitmapToImage(wrap);
                    predictbuf();
                }
                finally
                {
                    // Cleared in finally, so an exception in predictbuf does not leave the flag
                    // set and block every later frame.
                    imagelock = false;
                    if (rwLock.IsWriteLockHeld)
                    {
                        rwLock.ExitWriteLock();
                    }
                }

                // リソースが解放された後の操作はUIスレッドで行う
                this.BeginInvoke(new Action(() =>
                {
                    // The repaint is posted after the locks are released, so the UI thread never
                    // waits on them.
                    pictureBox_result.Invalidate();
                    flag_paintmain = false;
                }));
            }
        }

        /// <summary>
        /// Frame callback of the sink. Each buffer is handed to a Task.Run thread and the callback
        /// returns at once, so the sink keeps delivering frames while earlier ones are still being
        /// judged.
        /// </summary>
        private FrameQueuedResult sink_FrameQueued(IFrameQueueBuffer buffer)
        {
            // While closing, the buffer goes back unqueued and no work is started.
            if (flag_closing == true) return FrameQueuedResult.SkipReQueue;

            // A null buffer is only logged; nothing is queued back for it.
            if (buffer == null)
            {
                addlog("Error: Buffer Timeout ");
            }
            else
            {
                // The work runs on a thread-pool task. ContinueWith runs however the task ends,
                // even if it faults, so the buffer is always queued back to the sink.
                Task.Run(() =>
                {
                    icImagingControl1.DisplayImageBuffer(buffer);
                    // Rebuilt for every frame. Enumerable.Repeat fills all num_resultview slots
                    // with the same single 8-bit bitmap, not with separate copies.
                    resultsimage = Enumerable.Repeat(new Bitmap(cam_width, cam_height, PixelFormat.Format8bppIndexed), num_resultview).ToArray();

                    Bitmap wrap = buffer.CreateBitmapWrap();
                    // The sink delivers RGB32, so the Mat holds the colour channels in OpenCV's
                    // blue-first order and channel 0 below is blue.
                    Mat frame = OpenCvSharp.Extensions.BitmapConverter.ToMat(wrap);
                    wrap.Dispose(); // ToMat has copied the pixels

                    if (frame != null)
                    {
                        // Bチャンネルの抽出
                        Mat bChannel = new Mat();

                        Cv2.ExtractChannel(frame, bChannel, 0); // Bチャンネル

                        Mat adjustedBChannel = new Mat();
                        // Each pixel becomes value * 1.5 + 20, saturated to 0..255; for example 40
                        // becomes 80 and 200 becomes 320, which is clipped to 255.
                        bChannel.ConvertTo(adjustedBChannel, MatType.CV_8UC1, 1.5, 20); // コントラスト調整

                        // フレームの中央を計算
                        int centerX = adjustedBChannel.Cols / 2;
                        // For a 640x480 frame the centre is (320, 240), and with size / 2 = 2 the
                        // patch starts at (318, 238) and is 5x5. On a frame only 3 pixels wide, x
                        // is clamped to 0 and the width to 3.
                        int centerY = adjustedBChannel.Rows / 2;

                        // 5x5ピクセル領域のサイズを計算
                        int size = 5;
                        int x = Math.Max(0, centerX - size / 2);
                        int y = Math.Max(0, centerY - size / 2);
                        int width = Math.Min(size, adjustedBChannel.Cols - x);
                        int height = Math.Min(size, adjustedBChannel.Rows - y);

                        // 中央の5x5ピクセル領域を指定した矩形を作成
                        Rect centerRect = new Rect(x, y, width, height);

                        // 指定した矩形領域の輝度平均を計算
                        Mat roi = new Mat(adjustedBChannel, centerRect);
                        // The ROI is one channel, so Val0 holds the average brightness of the
                        // patch.
                        Scalar meanBrightness = Cv2.Mean(roi);
                        // The Mats hold native memory, so they are released once the mean is taken.
                        roi.Dispose(); adjustedBChannel.Dispose(); bChannel.Dispose(); frame.Dispose();

                        // 中央5x5ピクセルの輝度平均
                        addlog("5x5領域の輝度平均: " + meanBrightness.Val0.ToString());

                        double totalbrightness = meanBrightness.Val0;

                        // Only frames whose stretched patch mean is above 75 are judged; a raw
                        // mean of 40 gives 80 and passes, while a raw mean of 36 gives 74 and is
                        // skipped.
                        if (totalbrightness > 75)
                        {
                            copybuf(buffer);
                        }
                    }
                }).ContinueWith(task => icImagingControl1.Sink.QueueBuffer(buffer));
            }
            // Every buffer is returned with SkipReQueue, because the frame data is read later on a
            // Task.Run thread, which hands the buffer back to the sink when it is done.
            return FrameQueuedResult.SkipReQueue;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Must be read before the first prediction, because predictbuf divides by this value.
            QueryPerformanceFrequency(ref timefrequencyCounter);

            ColumnHeader logHeader = new ColumnHeader();
            logHeader.Width = 700;

            logHeader.Text = "Log";
            ColumnHeader resultHeader = new ColumnHeader();

            resultHeader.Width = 700;
            resultHeader.Text = "Result";

            flag_closing = false;

            // Searches the model folder next to the executable and all of its subfolders. The
            // extension comparison is case-sensitive, so ".DITOX" is not listed.
            try
            {
                //AIModel一覧の取得
                // Specify the directory where you want to start the search
                var directoryPath = AppDomain.CurrentDomain.BaseDirectory + "model";

                // Get all files with the specific extensions
                var extensions = new[] { ".ditox", ".ditir" };
                // A missing model folder lists no models.
                filepaths = (Directory.Exists(directoryPath) ? Directory.EnumerateFiles(directoryPath, "*.*", SearchOption.AllDirectories) : new string[0])
                                                                           .Where(file => extensions.Contains(Path.GetExtension(file)))
                                                                           .ToList();

                // Extract filenames
                var filenames = filepaths.Select(Path.GetFileName).ToList();

                //AIModel未登録の場合
                if(filenames.Count == 0)
                {
                    // With no model files, the form closes during Load and capture never starts.
                    MessageBox.Show($"No AImodel On PC", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.Close();
                    return;
                }

                // AIModel項目をコンボボックスに追加
                foreach (var filename in filenames)
                {
                    comboBox_modelpath.Items.Add(filename);
                }
                //デフォルトAIModelの選択
                if (comboBox_modelpath.Items.Count != 0)
                {
                    // readAIModel reads SelectedIndex, so the first model is selected before it is
                    // called.
                    comboBox_modelpath.SelectedIndex = 0;
                    comboBox_modelpath.Enabled = true;
                    button_modelload.Enabled = true;
                }

                //AIModelの読み込み
                readAIModel();

                if (!icImagingControl1.DeviceValid)
                {
                    icImagingControl1.LoadShowSaveDeviceState("lastDevice.xml");
                }
                else
                {
                    MessageBox.Show($"デバイスが見つかりませんでした。", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.Close();
                    return;
                }
                // Automatic live display is off; frames reach the control only through
                // DisplayImageBuffer in the sink task.
                icImagingControl1.LiveDisplayDefault = false;
                icImagingControl1.LiveCaptureLastImage = false;
                icImagingControl1.LiveDisplay = false;
                // The sink calls sink_FrameQueued with RGB32 frames and works with 5 buffers,
                // which the task hands back through QueueBuffer.
                icImagingControl1.Sink = new FrameQueueSink(sink_FrameQueued, MediaSubtypes.RGB32, 5);

                // Live capture starts only when a device is valid; otherwise Load finishes without
                // frames.
                if (icImagingControl1.DeviceValid) icImagingControl1.LiveStart();
                icImagingControl1.LiveDisplayZoomFactor = 0.98f;
                this.WindowState = FormWindowState.Maximized;
                pictureBox_result.Size = new System.Drawing.Size((int)(icImagingControl1.Width * 1.5), (int)(icImagingControl1.Height * 1.5));
            }
            catch (ICException ex)
            {
                // Only ICException is caught here; model-folder, model-loading or dialog errors
                // still escape Load.
                addlog("ErrorType:" + ex.GetType().ToString());
                addlog("ErrorException:" + ex.GetBaseException().ToString());
                addlog("Error:Form1_Load");
            }
        }

        /// <summary>
        /// Stops capture and tears down the locks and the predictor, in that order.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                flag_closing = true;
                // Live capture stops, and taking rwLock waits for a frame still being judged; the
                // exit below releases it again before the locks and the predictor are disposed.
                if (icImagingControl1.DeviceValid) icImagingControl1.LiveStop();
                // Blocks until a frame still inside copybuf releases rwLock, so no prediction is
                // running when the locks and the predictor are disposed.
                rwLock.EnterWriteLock();
                // IsWriteLockHeld is true only for the thread that owns the lock, so these checks
                // release predictLock and resultLock only if the UI thread holds them.
                if (predictLock != null && predictLock.IsWriteLockHeld)
                {
                    predictLock.ExitWriteLock();
                }
                // ロックが確実に解放されたことを確認する
                if (resultLock != null && resultLock.IsWriteLockHeld)
                {
                    resultLock.ExitWriteLock();
                }

                // ロックが確実に解放されたことを確認する
                if (rwLock != null && rwLock.IsWriteLockHeld)
                {
                    // Releases the rwLock taken above, before the locks are disposed.
                    rwLock.ExitWriteLock();
                }
                cancellationTokenSource?.Cancel();
                closeforms();
                rwLock.Dispose();
                predictLock.Dispose();
                resultLock.Dispose();
                // The predictor is disposed only when a model session is open.
                if (predict.CheckSession())
                {
                    predict.Dispose();
                }
            }
            catch (ICException ex)
            {
                addlog("ErrorType:" + ex.GetType().ToString());
                addlog("Error:Form1_FormClosing");
            }
        }

        /// <summary>
        /// Stops live capture and re-enables model selection, so a different model can be loaded
        /// while no frames arrive.
        /// </summary>
        private void button_close_Click(object sender, EventArgs e)
        {
            try
            {
                icImagingControl1.LiveStop();
                addlog("Stop Capturing");
                comboBox_modelpath.Enabled = true;
                button_modelload.Enabled = true;

                addlog("");
            }
            catch (ICException ex)
            {
                addlog("ErrorType:" + ex.GetType().ToString());
                addlog("Error:button_close_Click");
            }
        }

        /// <summary>
        /// Capture needs a loaded model. Live capture is stopped and restarted, and model selection
        /// stays disabled while it runs, so readAIModel cannot replace the predictor during
        /// judging.
        /// </summary>
        private void button_open_Click(object sender, EventArgs e)
        {
            try
            {
                if (!predict.CheckSession())
                {
                    MessageBox.Show($"Please Load AI Model First", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                icImagingControl1.LiveStop();
                // If no device is valid, the device dialog opens and the saved state is loaded
                // before capture restarts.
                if(!icImagingControl1.DeviceValid) icImagingControl1.LoadShowSaveDeviceState("lastDevice.xml");
                icImagingControl1.LiveStart();

                comboBox_modelpath.Enabled = false;
                button_modelload.Enabled = false;

                addlog("");

            }
            catch (ICException ex)
            {
                addlog("ErrorType:" + ex.GetType().ToString());
                addlog("Error:create_currentbitmap");
            }
        }

        private void button_modelload_Click(object sender, EventArgs e)
        {
            readAIModel();
        }

        /// <summary>
        /// Loads the model at the selected position of filepaths into a fresh predictor and
        /// rebuilds the class list, thresholds and target from its categories.
        /// </summary>
        private void readAIModel()
        {
            //AIModelのIDがNullかどうか確認する
            if (predict.CheckSession())
            {
                // An open session is disposed and replaced, so each load starts from an empty
                // predictor.
                predict.Dispose();
                predict = new Predictor();
            }

            var selectedItem = filepaths.ElementAt(comboBox_modelpath.SelectedIndex);
            string filename = Path.GetFileName(selectedItem);

            // The test checks whether "ditox" appears anywhere in the file name; ".ditir" files
            // are listed but only lead to the log message below.
            if (filename.Contains("ditox"))
            {
                predict.LoadModel(selectedItem, true, 0);
                if (predict.CheckSession()==true)
                {
                    predict.GetModelInfo(out modelInfo);
                    label_modelinfo.Text = modelInfo.ModelType.ToString();
                    addlog("");
                    addlog("DravaTor Predicter Opened");
                    addlog("Model Type: " + modelInfo.ModelType.ToString());
                    addlog("Model Status: " + modelInfo.ModelStatus.ToString());
                    addlog("Project Name: " + modelInfo.ProjectName.ToString());
                    addlog("Task Name: " + modelInfo.TaskName.ToString());

                    // All lists are cleared before they are filled again, so reloading a model
                    // does not throw on duplicate keys in Dictionary.Add.
                    comboBox_classthreshold.Items.Clear();
                    classlist.Clear();
                    categorylist.Clear();
                    categoryfontlist.Clear();

                    // These four model types have categories with thresholds; any other type, such
                    // as anomaly detection, disables the threshold controls.
                    if (modelInfo.ModelType == Predictor.ModelType.Classification ||
                        modelInfo.ModelType == Predictor.ModelType.ObjectDetection ||
                        modelInfo.ModelType == Predictor.ModelType.OrientedObjectDetection || 
                        modelInfo.ModelType == Predictor.ModelType.Segmentation)
                    {
                        numericUpDown_classthresholdvalue.Enabled = true;
                        comboBox_classthreshold.Enabled = true;

                        Predictor.AisvCategoryInfo categoryInfo;
                        //AISV_MODELTYPE_CLASSIFICATION				分類ラベルのカテゴリ情報
                        //AISV_MODELTYPE_OBJECTDETECTION			検出物体の分類ラベルのカテゴリ情報
                        //AISV_MODELTYPE_ORIENTEDOBJECTDETECTION	検出物体の分類ラベルのカテゴリ情報
                        //AISV_MODELTYPE_SEGMENTATION				分類ラベルのカテゴリ情報と描画色
                        predict.GetCategoryInfo(out categoryInfo);

                        // Categories are added in index order, so combo box index i is category i,
                        // which SetCategoryThreshold in the value handler relies on.
                        for (int i = 0; i < categoryInfo.Size; i++)
                        {
                            classlist.Add(categoryInfo.CategoryList[i].Name, categoryInfo.CategoryList[i].Threshold);
                            categorylist.Add(i, categoryInfo.CategoryList[i].Name);
                            categoryfontlist.Add(i, categoryInfo.CategoryList[i].Color);
                            comboBox_classthreshold.Items.Add(categoryInfo.CategoryList[i].Name);
                        }
                        // Setting SelectedIndex raises the combo box handler, which sets the
                        // threshold and the target from classlist; that is why classlist is filled
                        // first. A model with no categories would throw here.
                        comboBox_classthreshold.SelectedIndex = 0;
                        // The threshold must lie within the numeric box's range of 0 to 1, or this
                        // assignment throws.
                        numericUpDown_classthresholdvalue.Value = (decimal)classlist[categoryInfo.CategoryList[0].Name];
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
                    // After a failed load the fresh predictor has no session, so the start and
                    // device buttons refuse until a model loads.
                    predict.Dispose();
                    predict = new Predictor();
                    addlog("Error: Faild DravaTor Predicter Loading");
                }
            }
            else
            {
                addlog("Please select *.ditox file");
            }
        }

        /// <summary>
        /// Runs both for user edits and when code sets Value. The threshold of the selected
        /// category is sent to the predictor and also stored in classlist, so it returns when that
        /// class is selected again.
        /// </summary>
        private void classthresholdvalue_ValueChanged(object sender, EventArgs e)
        {
            predict.SetCategoryThreshold(comboBox_classthreshold.SelectedIndex, (float)numericUpDown_classthresholdvalue.Value);

            classlist[comboBox_classthreshold.Text] = (float)numericUpDown_classthresholdvalue.Value;
        }


        /// <summary>
        /// Wired to both TextChanged and SelectedIndexChanged. For example, selecting "NG" with a
        /// stored 0.3 shows 0.30 and makes "NG" the target; the second call sets the same values
        /// again.
        /// </summary>
        private void comboBox_classthreshold_TextChanged(object sender, EventArgs e)
        {
            // Show the stored threshold of the selected class and make it the target
            numericUpDown_classthresholdvalue.Value = (decimal)classlist[comboBox_classthreshold.Text];
            target = comboBox_classthreshold.Text;
        }

        /// <summary>
        /// Marks wheel events as handled, so scrolling over the list cannot change the selected
        /// class or its threshold.
        /// </summary>
        private void comboBox_classthreshold_MouseWheel(object sender, MouseEventArgs e)
        {
            HandledMouseEventArgs handledArgs = e as HandledMouseEventArgs;
            handledArgs.Handled = true;
        }

        /// <summary>
        /// Needs a loaded model, then runs the device dialog through LoadShowSaveDeviceState with
        /// the same state file used by Load and Start.
        /// </summary>
        private void button_device_Click(object sender, EventArgs e)
        {
            try
            {
                if (!predict.CheckSession())
                {
                    MessageBox.Show($"Please Load AI Model First", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                icImagingControl1.LoadShowSaveDeviceState("lastDevice.xml");
                addlog("Change Device Setting");
            }
            catch (ICException ex)
            {
                addlog("ErrorType:" + ex.GetType().ToString());
                addlog("Error:create_currentbitmap");
            }
        }

        /// <summary>
        /// The property settings are saved to the device state file as soon as the dialog closes,
        /// so Load and Start pick them up next time.
        /// </summary>
        private void button_propety_Click(object sender, EventArgs e)
        {
            try
            {
                icImagingControl1.ShowPropertyDialog();
                icImagingControl1.SaveDeviceStateToFile("lastDevice.xml");
                addlog("Change Device Setting");

            }
            catch (ICException ex)
            {
                addlog("ErrorType:" + ex.GetType().ToString());
                addlog("Error:create_currentbitmap");
            }
        }
    }
}
