using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using bgapi2_capture_cs;
using Xunit;

namespace Dravator.Tests
{
    /// 001_bgapi2capturecs: Form1 on the BGAPI2 stand-in camera, as Program runs it.
    public class Capture001Tests : IDisposable
    {
        /// <summary>
        /// The colours the generated camera frames are filled with; tests compare pixels back
        /// against them with ToArgb, and the JPEG check accepts a green of 190 to 210 around Ok's
        /// 200.
        /// </summary>
        static readonly Color Ok = Color.FromArgb(80, 200, 80), Ng = Color.FromArgb(220, 60, 80);
        Form1 form;
        /// <summary>
        /// The camera folder of the current test; the removal test renames it and updates this
        /// path, so Dispose deletes the folder wherever it ended.
        /// </summary>
        string camera;

        Form1 Start(string gevFormat = "BayerRG8", string u3vFormat = "RGB8", Color[] colours = null)
        {
            // With no colours given one Ok frame is used; an empty array, as the no-camera test
            // passes, leaves the form with no camera to list.
            camera = Ui.Camera(colours ?? new[] { Ok });
            Environment.SetEnvironmentVariable("BGAPI2_CAMERA_DIR", camera);
            Environment.SetEnvironmentVariable("BGAPI2_GEV_PIXELFORMAT", gevFormat);
            Environment.SetEnvironmentVariable("BGAPI2_U3V_PIXELFORMAT", u3vFormat);
            Ui.WatchMessageBoxes();
            form = new Form1();
            form.Show();
            Ui.WaitFor(() => false, 200);
            return form;
        }

        Form1 Open(string camera = "U3V", string gevFormat = "BayerRG8", string u3vFormat = "RGB8", params Color[] colours)
        {
            Ui.Models(("classification.ditox", Ui.Classification));
            // An empty params array is turned into null here so that Start falls back to the
            // single Ok frame; passing it on unchanged would give a camera without frames.
            Start(gevFormat, u3vFormat, colours.Length == 0 ? null : colours);
            Ui.Click(form, "button_modelload");
            var cameras = Ui.Get<ComboBox>(form, "comboBox_cam");
            // The first entry containing the text is chosen, e.g. "U3V" matches "StandIn-U3V -
            // U3V-0001"; a text that matches nothing gives index -1.
            cameras.SelectedIndex = cameras.Items.Cast<string>().ToList().FindIndex(c => c.Contains(camera));
            Ui.Click(form, "button_open");
            // Waiting for a classification line proves that both the model and the stream work
            // before the test goes on.
            Assert.True(Ui.WaitFor(() => Ui.Lines(Ui.Get<ListView>(form, "ResultBox")).Any(l => l.StartsWith("[Classification]"))));
            return form;
        }

        ListView Log { get { return Ui.Get<ListView>(form, "LogBox"); } }
        ListView Results { get { return Ui.Get<ListView>(form, "ResultBox"); } }
        BGAPI2.Device Device { get { return Ui.Get<BGAPI2.Device>(form, "mDevice"); } }

        /// Whether the result list's owner-draw handler draws anything for this line.
        bool Drawn(string line)
        {
            // First throws when no item has exactly this text, so a missing line fails the test
            // here.
            ListViewItem item = Results.Items.Cast<ListViewItem>().First(i => i.Text == line);
            using (var bitmap = new Bitmap(300, 20))
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                Ui.Call(form, "ResultBox_DrawSubItem", Results, new DrawListViewSubItemEventArgs(g, new Rectangle(0, 0, 300, 20), item, item.SubItems[0], item.Index, 0, Results.Columns[0], 0));
                // All 6000 pixels are scanned, index i mapping to column i % 300 and row i / 300;
                // any non-white pixel counts as drawn.
                return Enumerable.Range(0, 300 * 20).Any(i => bitmap.GetPixel(i % 300, i / 300).ToArgb() != Color.White.ToArgb());
            }
        }

        public void Dispose()
        {
            if (form != null && !form.IsDisposed) form.Close();
            Ui.WaitFor(() => false, 100);
            // The folder is deleted only after the form is closed and the pause has passed.
            if (camera != null && Directory.Exists(camera)) Directory.Delete(camera, true);
            // The error check comes last because a failing assert throws, and the cleanup above
            // must run first.
            lock (Ui.Errors) Assert.Empty(Ui.Errors);
        }

        [Fact]
        public void StartUpListsModelsSystemsAndCameras()
        {
            Ui.Models(("classification.ditox", Ui.Classification), ("other.ditir", "x"), ("notes.txt", "x"));
            Start();
            // Only the .ditox and .ditir files are expected in the list, not notes.txt; the names
            // are sorted first because the list's order is not fixed.
            Assert.Equal(new[] { "classification.ditox", "other.ditir" }, Ui.Get<ComboBox>(form, "comboBox_modelpath").Items.Cast<string>().OrderBy(n => n));
            Assert.Equal(new[] { "StandIn-GEV - GEV-0001", "StandIn-U3V - U3V-0001" }, Ui.Get<ComboBox>(form, "comboBox_cam").Items.Cast<string>());
            var log = Ui.Lines(Log);
            Assert.Contains(log, l => l.StartsWith("ImageProcessorVer:"));
            // The two systems are the GEV and U3V ones, matching the two cameras listed above.
            Assert.Contains("2 systems on PC", log);
            Assert.Contains(log, l => l.StartsWith("InterfaceType:U3V"));
            Assert.Contains("Model:StandIn-GEV [S/N:GEV-0001]", log);
        }

        [Fact]
        public void StartUpWithoutModelsOrCamerasSaysSoAndCloses()
        {
            Ui.Models();
            Start();
            Assert.True(Ui.Said("No AImodel On PC"));
            // The window is expected to close or hide after the message; Start then builds a
            // second form for the case with no camera.
            Assert.True(Ui.WaitFor(() => form.IsDisposed || !form.Visible));

            Ui.Models(("classification.ditox", Ui.Classification));
            Start(colours: new Color[0]);
            Assert.True(Ui.Said("No Camera devices On PC"));
            Assert.True(Ui.WaitFor(() => form.IsDisposed || !form.Visible));
        }

        [Fact]
        public void LoadModelShowsItsInfoAndClasses()
        {
            Ui.Models(("a.ditox", Ui.Classification), ("b.ditir", "x"), ("bad.ditox", "type=Nonsense\n"));
            Start();
            var models = Ui.Get<ComboBox>(form, "comboBox_modelpath");
            models.SelectedIndex = models.Items.IndexOf("b.ditir");
            Ui.Click(form, "button_modelload");
            // A .ditir model is refused with a hint, and a .ditox with an unknown type fails to
            // load; each time only the log's last line is checked.
            Assert.Equal("Please select *.ditox file", Ui.Lines(Log).Last());
            models.SelectedIndex = models.Items.IndexOf("bad.ditox");
            Ui.Click(form, "button_modelload");
            Assert.Equal("Error: Faild DravaTor Predicter Loading", Ui.Lines(Log).Last());

            models.SelectedIndex = models.Items.IndexOf("a.ditox");
            Ui.Click(form, "button_modelload");
            Assert.Equal("Classification", Ui.Get<Label>(form, "label_modelinfo").Text);
            var log = Ui.Lines(Log);
            Assert.Contains("Model Type: Classification", log);
            Assert.Contains("Project Name: Inspect", log);
            Assert.Contains("Task Name: OkNg", log);
            Assert.Equal(new[] { "OK", "NG" }, Ui.Get<ComboBox>(form, "comboBox_classthreshold").Items.Cast<string>());
            // Rounded to two places so small float-to-decimal differences in the threshold do not
            // matter.
            Assert.Equal(0.3m, Math.Round(Ui.Get<NumericUpDown>(form, "numericUpDown_classthresholdvalue").Value, 2));
        }

        [Fact]
        public void OpenRunsEveryFrameThroughTheModel()
        {
            // A model file is written as lines of type and category, each category giving a name,
            // three colour components and a threshold.
            Ui.Models(("classification.ditox", Ui.Classification), ("anomaly.ditox", "type=AnomalyDetection\ncategory=good,128,128,128,0\ncategory=flaw,255,0,0,0.05\n"));
            Start(colours: new[] { Ng });
            Ui.Click(form, "button_open");
            // Opening before any model is loaded is refused with a message.
            Assert.True(Ui.Said("Please Load AI Model First"));

            var models = Ui.Get<ComboBox>(form, "comboBox_modelpath");
            models.SelectedIndex = models.Items.IndexOf("classification.ditox");
            Ui.Click(form, "button_modelload");
            Ui.Get<ComboBox>(form, "comboBox_cam").SelectedIndex = 1; // U3V, RGB8
            Ui.Click(form, "button_open");
            // Every frame is filled with Ng, so the whole frame is expected to be class NG at
            // 100%.
            Assert.True(Ui.WaitFor(() => Ui.Lines(Results).Contains("[Classification] Result:NG [100%]")));
            Assert.True(Drawn("[Classification] Result:NG [100%]"));
            Assert.True(Ui.WaitFor(() => form.Text.Contains("Stream[GoodFrames]:")));
            Assert.StartsWith("Predict processing time: ", Ui.Get<Label>(form, "label_predicttime").Text);
            // The log is expected to report the switch from the RGB8 the camera was given to BGR8.
            Assert.Contains("PixelFormat:Changed -> BGR8", Ui.Lines(Log));
            Assert.Equal(Ng.ToArgb(), Ui.Get<Bitmap>(form, "currentimage").GetPixel(10, 10).ToArgb());
            var predictLock = Ui.Get<ReaderWriterLockSlim>(form, "predictLock");
            predictLock.EnterReadLock(); // as the prediction view reads it
            try { Assert.Equal(Ng.ToArgb(), Ui.Get<Bitmap>(form, "predictimage").GetPixel(0, 0).ToArgb()); } // the NG border
            finally { predictLock.ExitReadLock(); }
            // each prediction's bitmap is released once the next one replaces it (NG is no target, so
            // the history holds none of them)
            Bitmap earlier = Ui.Get<Bitmap>(form, "predictimage");
            Assert.True(Ui.WaitFor(() => Ui.Get<Bitmap>(form, "predictimage") != earlier));
            // The earlier bitmap is expected to be disposed, and a disposed GDI+ Bitmap throws
            // ArgumentException when its Width is read.
            Assert.Throws<ArgumentException>(() => earlier.Width);

            // Lines that name no class are drawn too: a black frame, under every class's threshold,
            // and an anomaly model, whose names the class list does not hold.
            Ui.Click(form, "button_close");
            // The black frame is written at 64 by 48, the frame size the save test reads back.
            using (var black = TestData.Image(64, 48, Color.Black)) black.Save(Path.Combine(camera, "1.png"));
            Ui.Click(form, "button_open");
            // Under every threshold no class is named, so the line carries an empty name and 0%.
            Assert.True(Ui.WaitFor(() => Ui.Lines(Results).Contains("[Classification] Result: [0%]")));
            Assert.True(Drawn("[Classification] Result: [0%]"));
            Ui.Click(form, "button_close");
            models.SelectedIndex = models.Items.IndexOf("anomaly.ditox");
            Ui.Click(form, "button_modelload");
            Ui.Click(form, "button_open");
            Assert.True(Ui.WaitFor(() => Ui.Lines(Results).Any(l => l.StartsWith("[Anomaly] Result:"))));
            Assert.True(Drawn(Ui.Lines(Results).First(l => l.StartsWith("[Anomaly] Result:"))));
        }

        [Theory] // each pixel-format branch of create_currentbitmap
        [InlineData("GEV", "BayerRG8", "DataBlockComplete", 80, 200, 80)]
        [InlineData("U3V", "Mono8", "GoodFrames", 150, 150, 150)]
        [InlineData("U3V", "Mono12", "GoodFrames", 150, 150, 150)]
        public void EveryPixelFormatReachesTheViews(string camera, string format, string counter, int r, int g, int b)
        {
            // The same format is given to both the GEV and the U3V camera, so whichever is opened
            // uses it.
            Open(camera, format, format);
            Assert.True(Ui.WaitFor(() => form.Text.Contains("Stream[" + counter + "]:")));
            Assert.Equal(Color.FromArgb(r, g, b).ToArgb(), Ui.Get<Bitmap>(form, "currentimage").GetPixel(20, 20).ToArgb());
            // Both mono formats are expected to end as Mono8 on the camera, while a colour format
            // reads back as it was set.
            Assert.Equal("Mono8" == format || "Mono12" == format ? "Mono8" : format, (string)Device.RemoteNodeList["PixelFormat"].Value);
        }

        [Fact]
        public void CloseStopsAndReleasesAndCanReopen()
        {
            Open();
            Ui.Click(form, "button_close");
            Assert.True(Ui.Get<Button>(form, "button_open").Enabled);
            Assert.False(Ui.Get<Button>(form, "button_close").Enabled);
            Assert.True(Ui.Get<ComboBox>(form, "comboBox_cam").Enabled);
            Assert.False(Device.IsOpen);
            Assert.Contains("Model:StandIn-U3V[S/N:U3V-0001] was closed", Ui.Lines(Log));
            // Closing is expected to empty the buffer list as well as close the device.
            Assert.Equal(0, Ui.Get<BGAPI2.BufferList>(form, "bufferList").Count);

            Ui.Get<ListView>(form, "ResultBox").Items.Clear();
            Ui.Click(form, "button_open");
            Assert.True(Ui.WaitFor(() => Ui.Lines(Ui.Get<ListView>(form, "ResultBox")).Any(l => l.StartsWith("[Classification]"))));
            // The event's delegate field is read by reflection; a single entry after closing and
            // reopening shows that the handler added on open was removed on close, since
            // unregistering alone stops events but keeps handlers.
            var handlers = (Delegate)typeof(BGAPI2.Events.DataStreamEventControl).GetField("NewBufferEvent", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Ui.Get<BGAPI2.DataStream>(form, "mDataStream"));
            Assert.Single(handlers.GetInvocationList()); // each frame is handled once after reopening

            // Close waits for a frame still being copied and predicted before releasing its buffers.
            Ui.Click(form, "button_close");
            // A 1600 by 1200 frame makes copying and predicting slow enough that the prediction
            // lock can be caught held.
            using (var large = TestData.Image(1600, 1200, Ok)) large.Save(Path.Combine(camera, "0.png"));
            Ui.Click(form, "button_open");
            Assert.True(Ui.WaitFor(() => Ui.Held(Ui.Get<ReaderWriterLockSlim>(form, "predictLock"))));
            Ui.Click(form, "button_close");
            // Once close returns, the frame lock must be free, so close waited for the frame in
            // progress.
            Assert.False(Ui.Held(Ui.Get<ReaderWriterLockSlim>(form, "rwLock")));
        }

        [Fact]
        public void SaveWritesTheFrameByExtension()
        {
            Open();
            var dialog = Ui.Get<SaveFileDialog>(form, "saveFileDialog");
            foreach (var (extension, format) in new[] { (".bmp", ImageFormat.Bmp), (".jpeg", ImageFormat.Jpeg), (".png", ImageFormat.Png), (".tif", ImageFormat.Tiff) })
            {
                dialog.FileName = Path.Combine(camera, "saved" + extension);
                // The FileOk handler is called directly, so no dialog is shown; the file name set
                // above decides the format.
                Ui.Call(form, "saveFileDialog_FileOk", dialog, new System.ComponentModel.CancelEventArgs());
                using (var saved = new Bitmap(dialog.FileName))
                {
                    Assert.Equal(format.Guid, saved.RawFormat.Guid);
                    Assert.Equal((64, 48), (saved.Width, saved.Height));
                    // The pixel is read inside the Ok frame; the range allows for JPEG changing
                    // Ok's green of 200.
                    Assert.InRange(saved.GetPixel(30, 30).G, 190, 210);
                }
            }
        }

        [Theory]
        [InlineData("U3V")]
        [InlineData("GEV")]
        public void TriggerModeWaitsForSendTrigger(string camera)
        {
            Open(camera);
            var trigger = Ui.Get<Button>(form, "button_triggermode");
            Ui.Click(form, "button_triggermode");
            Assert.Equal("TriggerMode:On", trigger.Text);
            var buffers = Ui.Get<BGAPI2.BufferList>(form, "bufferList");
            Ui.WaitFor(() => false, 300);
            // The delivered count is sampled after a pause and compared after another; in trigger
            // mode it must not move until a trigger is sent.
            ulong before = buffers.DeliveredCount;
            Ui.WaitFor(() => false, 300);
            Assert.Equal(before, buffers.DeliveredCount);
            Ui.Click(form, "button_sendtrigger");
            Assert.True(Ui.WaitFor(() => buffers.DeliveredCount == before + 1));
            Ui.WaitFor(() => false, 200);
            // After the pause the count is still one higher, so one trigger gives exactly one
            // frame.
            Assert.Equal(before + 1, buffers.DeliveredCount);

            Ui.Click(form, "button_triggermode");
            Assert.Equal("TriggerMode:Off", trigger.Text);
            // With trigger mode off frames flow freely again, so more than three new ones are
            // expected.
            Assert.True(Ui.WaitFor(() => buffers.DeliveredCount > before + 3));
        }

        [Fact]
        public void WhiteBalanceOnceOnACameraThatHasIt()
        {
            Open("GEV");
            Assert.True(Ui.Get<Button>(form, "button_whitebalance").Enabled);
            Ui.Click(form, "button_whitebalance");
            Assert.Equal("Once", (string)Device.RemoteNodeList["BalanceWhiteAuto"].Value);
            Assert.Contains("White Balance was adjusted.", Ui.Lines(Log));
            form.Close();
            // Open builds a new form after the old one is closed, here on the U3V camera, whose
            // white balance button must stay disabled.
            Open("U3V");
            Assert.False(Ui.Get<Button>(form, "button_whitebalance").Enabled);
        }

        [Fact]
        public void CameraSettingsAreClampedAndReadBack()
        {
            Open();
            var remote = Device.RemoteNodeList;
            var exposure = Ui.Get<NumericUpDown>(form, "numericUpDown_exposure");
            Assert.Equal("Continuous", (string)remote["ExposureAuto"].Value); // 0 = auto after opening
            exposure.Value = 5;
            // A value of 5 is expected to come back as 20, with automatic exposure switched off.
            Assert.Equal((20m, "Off"), (exposure.Value, (string)remote["ExposureAuto"].Value));
            exposure.Value = 30000;
            Assert.Equal(30000.0, (double)remote["ExposureTime"].Value);
            exposure.Value = 0;
            Assert.Equal("Continuous", (string)remote["ExposureAuto"].Value);

            var gain = Ui.Get<NumericUpDown>(form, "numericUpDown_gain");
            // Min keeps the value within the control's Maximum, since setting a NumericUpDown
            // above it throws; 24 is expected on the camera in either case.
            gain.Value = Math.Min(gain.Maximum, 30);
            Assert.Equal(24.0, (double)remote["Gain"].Value);
            gain.Value = 0;
            // Zero switches gain back to automatic, as for exposure.
            Assert.Equal("Continuous", (string)remote["GainAuto"].Value);

            var framerate = Ui.Get<CheckBox>(form, "checkBox_framerate");
            framerate.Checked = false;
            // Unchecking turns the frame rate limit off on the camera and relabels the box.
            Assert.Equal(("Off", false), (framerate.Text, (bool)remote["AcquisitionFrameRateEnable"].Value));
            framerate.Checked = true;
            var rate = Ui.Get<NumericUpDown>(form, "numericUpDown_framerate");
            rate.Value = 10;
            Assert.Equal(10.0, (double)remote["AcquisitionFrameRate"].Value);

            var gamma = Ui.Get<CheckBox>(form, "checkBox_gamma");
            gamma.Checked = false;
            Assert.False((bool)remote["LUTEnable"].Value);
            gamma.Checked = true;
            Ui.Get<NumericUpDown>(form, "numericUpDown_gamma").Value = 2;
            Assert.Equal((true, 2.0), ((bool)remote["LUTEnable"].Value, (double)remote["Gamma"].Value));
        }

        [Fact]
        public void ChoosingAClassMakesItTheTargetAndSetsItsThreshold()
        {
            Open();
            var classes = Ui.Get<ComboBox>(form, "comboBox_classthreshold");
            var value = Ui.Get<NumericUpDown>(form, "numericUpDown_classthresholdvalue");
            classes.SelectedIndex = 1;
            // Selecting a class also makes it the form's target.
            Assert.Equal("NG", Ui.Get<string>(form, "target"));
            value.Value = 0.9m;
            Ui.Get<Predictor>(form, "predict").GetCategoryInfo(out Predictor.AisvCategoryInfo info);
            Assert.Equal(0.9f, info.CategoryList[1].Threshold, 3);
            // Only the selected class's threshold changes; OK keeps its 0.3.
            Assert.Equal(0.3f, info.CategoryList[0].Threshold, 3);
            classes.SelectedIndex = 0;
            // Going back to OK shows its own threshold again and makes it the target.
            Assert.Equal((0.3m, "OK"), (Math.Round(value.Value, 2), Ui.Get<string>(form, "target")));
            value.Value = 1; // the whole frame is OK: its share, 100%, still reaches 1.0
            var results = Ui.Get<ListView>(form, "ResultBox");
            Assert.True(Ui.WaitFor(() => Ui.Lines(results).Contains("[Classification] Result:OK [100%]")));
        }

        [Fact]
        public void RightClickTogglesFitAndFpsCounts()
        {
            Open();
            var label = Ui.Get<Label>(form, "label_resized");
            Assert.Equal("[Resize:On]", label.Text);
            var main = Ui.Get<PictureBox>(form, "pictureBox_main");
            Ui.Call(form, "pictureBox_main_MouseClick", main, new MouseEventArgs(MouseButtons.Right, 1, 10, 10, 0));
            // Each right click toggles between fitting and full size, as the label shows.
            Assert.Equal("[Resize:Off]", label.Text);
            Ui.Call(form, "pictureBox_main_MouseClick", main, new MouseEventArgs(MouseButtons.Right, 1, 10, 10, 0));
            Assert.Equal("[Resize:On]", label.Text);

            Ui.Set(form, "cam_width", 4000); // larger than the panel, so the view is fitted
            Ui.Set(form, "cam_height", 3000);
            Ui.Call(form, "splitContainer1_Panel1_Resize", form, EventArgs.Empty);
            // With a 4000 by 3000 camera the view must fit in the panel while touching it on at
            // least one side.
            var fitted = Ui.Get<Rectangle>(form, "mainPicbox_resized");
            var panel = Ui.Get<SplitContainer>(form, "splitContainer5").Panel1;
            Assert.True(fitted.Width <= panel.Width && fitted.Height <= panel.Height && (fitted.Width == panel.Width || fitted.Height == panel.Height));
            // The frame rate label is parsed with the invariant culture and must exceed 5 within
            // three seconds.
            Assert.True(Ui.WaitFor(() => double.Parse(Ui.Get<Label>(form, "label_fps").Text, System.Globalization.CultureInfo.InvariantCulture) > 5, 3000));
        }

        [Fact]
        public void RemovingTheCameraClosesTheProgram()
        {
            Open();
            // Moving the folder away is what makes the camera count as removed; the path is
            // updated so Dispose deletes the moved folder.
            Directory.Move(camera, camera + "-gone");
            camera += "-gone";
            Assert.True(Ui.Said("was Removed", 10000));
            Assert.True(Ui.WaitFor(() => form.IsDisposed || !form.Visible));
            Assert.False(Device.IsOpen);
        }

        [Fact]
        public void ClosingTheWindowReleasesEverything()
        {
            Open("GEV");
            var device = Device;
            var systems = Ui.Get<BGAPI2.System[]>(form, "mSystem");
            var predict = Ui.Get<Predictor>(form, "predict");
            form.Close();
            Assert.False(device.IsOpen);
            Assert.All(systems, s => Assert.False(s.IsOpen));
            Assert.False(predict.CheckSession());
            // Closing the window is also expected to reset the first system's ActionInterfaceIP to
            // 0.
            Assert.Equal(0L, (long)systems[0].NodeList["ActionInterfaceIP"].Value);
        }
    }
}
