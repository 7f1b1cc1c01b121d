/*
 * Drives the inspection window Form1 end to end through the Ui helper. Each test writes model
 * files, then starts the form on a camera folder built from a list of frame colours, and waits on
 * labels, buttons and saved stills. Start resets the shared disk state (lastDevice.xml and the
 * stills folder) before every form, so one test cannot see another's files. Tests that call Start
 * twice close the first form before starting the second. Dispose closes the form, removes the
 * camera folder and fails the test if Ui.Errors holds anything.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ic35_capture_cs;
using TIS.Imaging;
using Xunit;

namespace Dravator.Tests
{
    /// 004_ic35capturecs: Form1 on the TIS.Imaging stand-in camera, as Program runs it.
    public class Inspection004Tests : IDisposable
    {
        /// <summary>
        /// The theory pairs these colours with the "OK" and "NG" verdicts of the Ui.Classification
        /// model, so frames of either colour get a known judgement.
        /// </summary>
        static readonly Color Ok = Color.FromArgb(80, 200, 80), Ng = Color.FromArgb(220, 60, 80);
        /// <summary>
        /// The second part is rooted, so on Windows Path.Combine drops the base directory and this
        /// is D:\ImageResults itself.
        /// </summary>
        static readonly string Stills = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "D:\\ImageResults");
        Form1 form;
        string camera;

        /// <summary>
        /// Builds a camera folder whose frames have the given colours and names it in
        /// TIS_CAMERA_DIR before the form exists. Deleting lastDevice.xml and the stills folder
        /// means later checks read only what this form wrote.
        /// </summary>
        Form1 Start(params Color[] colours)
        {
            camera = Ui.Camera(colours);
            Environment.SetEnvironmentVariable("TIS_CAMERA_DIR", camera);
            File.Delete("lastDevice.xml");
            if (Directory.Exists(Stills)) Directory.Delete(Stills, true);
            // Called before the form is built, so message boxes raised while the form constructs
            // and loads are caught for Ui.Said, as in the no-model case.
            Ui.WatchMessageBoxes();
            form = new Form1();
            form.Show();
            // The condition never holds, so this waits the full 200 ms for the form to settle
            // after Show.
            Ui.WaitFor(() => false, 200);
            return form;
        }

        /// <summary>
        /// Both properties look the control up by its field name on every call, so they follow
        /// whichever form Start made last.
        /// </summary>
        Label Judgement { get { return Ui.Get<Label>(form, "label_Judgement"); } }
        ICImagingControl Camera { get { return Ui.Get<ICImagingControl>(form, "icImagingControl1"); } }

        /// A frame of one colour, handed to the program as the sink hands its buffers.
        class Frame : IFrameQueueBuffer
        {
            readonly Color colour;
            public Frame(Color colour) { this.colour = colour; }
            public Bitmap CreateBitmapWrap() { return TestData.Image(64, 48, colour); }
        }

        /// <summary>
        /// The form is closed and given 100 ms before its camera folder is deleted. Ui.Errors is
        /// checked last, so errors raised during shutdown also fail the test.
        /// </summary>
        public void Dispose()
        {
            if (form != null && !form.IsDisposed) form.Close();
            Ui.WaitFor(() => false, 100);
            if (camera != null) Directory.Delete(camera, true);
            // Errors is read under the same lock as the other users of that shared list.
            lock (Ui.Errors) Assert.Empty(Ui.Errors);
        }

        [Fact]
        public void StartUpLoadsTheFirstModelAndGoesLive()
        {
            Ui.Models(("classification.ditox", Ui.Classification));
            Start(Ok);
            Assert.Equal("Classification", Ui.Get<Label>(form, "label_modelinfo").Text);
            Assert.True(Camera.DeviceValid);
            Assert.IsType<FrameQueueSink>(Camera.Sink);
            Assert.Equal(FormWindowState.Maximized, form.WindowState);
            Assert.Contains("StandIn Camera", File.ReadAllText("lastDevice.xml"));

            // With Ui.Models() and no arguments there is no model file, so the second form must
            // report that and then close or hide itself.
            form.Close();
            Ui.Models();
            Start(Ok);
            Assert.True(Ui.Said("No AImodel On PC"));
            Assert.True(Ui.WaitFor(() => form.IsDisposed || !form.Visible));
        }

        [Theory]
        [InlineData(80, 200, 80, "OK [100%]", "OK")]
        [InlineData(220, 60, 80, "NG [100%]", "NG")]
        public void BrightFramesAreJudgedAndSaved(int r, int g, int b, string judgement, string folder)
        {
            Ui.Models(("classification.ditox", Ui.Classification));
            Start(Color.FromArgb(r, g, b));
            Ui.Get<CheckBox>(form, "check_saveimage").Checked = true;
            // The label text is the category name followed by its probability in brackets.
            Assert.True(Ui.WaitFor(() => Judgement.Text == judgement));
            Assert.Equal(folder == "OK" ? Color.Green : Color.Red, Judgement.ForeColor);
            Assert.True(Ui.WaitFor(() => Ui.Get<PictureBox>(form, "pictureBox_result").Image != null));
            // more frames than the sink's 5 buffers
            Assert.True(Ui.WaitFor(() => Directory.Exists(Path.Combine(Stills, folder)) && Directory.GetFiles(Path.Combine(Stills, folder), "*.bmp").Length > 8));
            // All frames share one colour, so any saved still must carry the frame colour at an
            // inner pixel.
            using (var still = new Bitmap(Directory.GetFiles(Path.Combine(Stills, folder)).First()))
                Assert.Equal((r, g, b), (still.GetPixel(5, 5).R, still.GetPixel(5, 5).G, still.GetPixel(5, 5).B));
        }

        [Fact]
        public void OtherClassesGoToUnknownAndDarkFramesAreNotJudged()
        {
            // The only category, "scratch", has the Ok colour, so Ok frames are judged "scratch".
            // That is neither OK nor NG, so the label turns red and the stills go to "unknown".
            Ui.Models(("classification.ditox", "type=Classification\ncategory=scratch,80,200,80,0.3\n"));
            Start(Color.FromArgb(20, 20, 20), Ok); // blue 20 gives 50, under the gate; blue 80 gives 140
            Ui.Get<CheckBox>(form, "check_saveimage").Checked = true;
            Assert.True(Ui.WaitFor(() => Judgement.Text == "scratch [100%]"));
            Assert.Equal(Color.Red, Judgement.ForeColor);
            Assert.True(Ui.WaitFor(() => Directory.Exists(Path.Combine(Stills, "unknown"))));
            form.Close();

            // Only dark frames, so after 1.5 s both labels must still show their initial text,
            // meaning no frame was judged.
            Start(Color.Black, Color.FromArgb(30, 30, 30));
            Ui.WaitFor(() => false, 1500);
            Assert.Equal("OK/NG判定", Judgement.Text);
            Assert.Equal("Predict processing time:", Ui.Get<Label>(form, "label_predicttime").Text);
        }

        [Fact]
        public void StopAndStartLiveAgain()
        {
            Ui.Models(("classification.ditox", Ui.Classification));
            Start(Ok);
            Assert.True(Ui.WaitFor(() => Judgement.Text == "OK [100%]"));
            // After stopping live, the model button is enabled again. The label is cleared and
            // watched for 500 ms to prove no frame is judged while stopped.
            Ui.Click(form, "button_close");
            Assert.True(Ui.Get<Button>(form, "button_modelload").Enabled);
            Judgement.Text = "";
            Ui.WaitFor(() => false, 500);
            Assert.Equal("", Judgement.Text);
            // the label shows the verdict of the frame just judged, not of the one before
            Ui.Call(form, "copybuf", new Frame(Ng));
            Ui.Call(form, "copybuf", new Frame(Ok));
            Assert.Equal(("OK [100%]", Color.Green), (Judgement.Text, Judgement.ForeColor));
            Assert.True(Judgement.Parent.ClientRectangle.Contains(Judgement.Bounds)); // still in view after its size changed
            // Starting live again disables model loading and must resume judging.
            Ui.Click(form, "button_open");
            Assert.False(Ui.Get<Button>(form, "button_modelload").Enabled);
            Assert.True(Ui.WaitFor(() => Judgement.Text == "OK [100%]"));
        }

        [Fact] // refused before a model
        public void StartAndDeviceAreRefusedBeforeAModel()
        {
            // The folder holds only a .ditir file, so no model loads and both the live and device
            // buttons must refuse.
            Ui.Models(("only.ditir", "x"));
            Start(Ok);
            Ui.Click(form, "button_open");
            Assert.True(Ui.Said("Please Load AI Model First"));
            // Clearing the messages makes the second Said check see only what the device button
            // shows.
            lock (Ui.Messages) Ui.Messages.Clear();
            Ui.Click(form, "button_device");
            Assert.True(Ui.Said("Please Load AI Model First"));
        }

        [Fact]
        public void LoadAnotherModelTwice()
        {
            // The four files cover a good classification model, a .ditir file, an object detection
            // model and a file with an unknown type. They are loaded in an order that ends back on
            // the good model.
            Ui.Models(("a.ditox", Ui.Classification), ("b.ditir", "x"), ("c.ditox", "type=ObjectDetection\ncategory=part,255,0,0,0.5\n"), ("d.ditox", "type=Nonsense\n"));
            Start(Ok);
            var models = Ui.Get<ComboBox>(form, "comboBox_modelpath");
            var predict = new Func<Predictor>(() => Ui.Get<Predictor>(form, "predict"));
            models.SelectedIndex = models.Items.IndexOf("b.ditir");
            Ui.Click(form, "button_modelload");
            // Loading the .ditir file leaves the predictor without a session.
            Assert.False(predict().CheckSession());
            models.SelectedIndex = models.Items.IndexOf("c.ditox");
            Ui.Click(form, "button_modelload");
            Assert.Equal("ObjectDetection", Ui.Get<Label>(form, "label_modelinfo").Text);
            Ui.WaitFor(() => false, 500); // frames go through the object detection model
            models.SelectedIndex = models.Items.IndexOf("d.ditox");
            Ui.Click(form, "button_modelload");
            Assert.False(predict().CheckSession());
            Ui.WaitFor(() => false, 800); // frames go through the failed load, more than the sink has buffers
            models.SelectedIndex = models.Items.IndexOf("a.ditox");
            Ui.Click(form, "button_modelload");
            // After failed loads, reloading the classification model must restore its session, its
            // name, its class list and live judging.
            Assert.True(predict().CheckSession());
            Assert.Equal("Classification", Ui.Get<Label>(form, "label_modelinfo").Text);
            Assert.Equal(new[] { "OK", "NG" }, Ui.Get<ComboBox>(form, "comboBox_classthreshold").Items.Cast<string>());
            Judgement.Text = "";
            Assert.True(Ui.WaitFor(() => Judgement.Text == "OK [100%]"));
        }

        [Fact]
        public void DeviceAndPropertyDialogsSaveTheState()
        {
            Ui.Models(("classification.ditox", Ui.Classification));
            Start(Ok);
            // Writing junk first proves the device dialog really rewrites the file.
            File.WriteAllText("lastDevice.xml", "not a device");
            Ui.Click(form, "button_device");
            Assert.Contains("StandIn Camera", File.ReadAllText("lastDevice.xml"));

            // While the click is inside the Properties dialog, this timer polls every 50 ms, finds
            // the dialog by its title, sets FrameRate to 25 and closes it with OK, so the click
            // can return.
            var answer = new Timer { Interval = 50 };
            answer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text.EndsWith("Properties"));
                if (dialog == null) return;
                answer.Stop();
                ((NumericUpDown)dialog.Controls["FrameRate"]).Value = 25;
                dialog.DialogResult = DialogResult.OK;
            };
            answer.Start();
            Ui.Click(form, "button_propety");
            Assert.Contains("framerate=\"25\"", File.ReadAllText("lastDevice.xml"));
        }

        [Fact]
        public void ChoosingAClassMakesItTheTargetAndSetsItsThreshold()
        {
            Ui.Models(("classification.ditox", Ui.Classification));
            Start(Ok);
            var classes = Ui.Get<ComboBox>(form, "comboBox_classthreshold");
            // Index 1 is "NG", as the class list is OK then NG.
            classes.SelectedIndex = 1;
            Assert.Equal("NG", Ui.Get<string>(form, "target"));
            Ui.Get<NumericUpDown>(form, "numericUpDown_classthresholdvalue").Value = 0.8m;
            Ui.Get<Predictor>(form, "predict").GetCategoryInfo(out Predictor.AisvCategoryInfo info);
            // The NumericUpDown value is a decimal and the threshold is a float, so the check
            // allows three decimal places.
            Assert.Equal(0.8f, info.CategoryList[1].Threshold, 3);
        }

        [Fact]
        public void ClosingStopsCleanly()
        {
            // many categories make each prediction slow
            Ui.Models(("classification.ditox", Ui.Classification + string.Concat(Enumerable.Range(0, 100).Select(i => "category=dark" + i + ",0,0,0,0.9\n"))));
            Start(Ok);
            Assert.True(Ui.WaitFor(() => Judgement.Text == "OK [100%]"));
            // a frame still being predicted when the window closes is finished before the predictor goes
            Ui.Click(form, "button_close");
            // A 1600x1200 frame is put in the camera folder while live is stopped, so the next
            // prediction is slow enough to still be running at close.
            using (var large = TestData.Image(1600, 1200, Ok)) large.Save(Path.Combine(camera, "0.png"));
            Ui.Click(form, "button_open");
            // The predict lock being held shows that a frame is being predicted at this moment.
            Assert.True(Ui.WaitFor(() => Ui.Held(Ui.Get<System.Threading.ReaderWriterLockSlim>(form, "predictLock"))));
            var predict = Ui.Get<Predictor>(form, "predict");
            bool judging = true;
            // This handler runs after the form's own FormClosing handler. Reading false for
            // imagelock shows that the form waited for the running frame before closing.
            form.FormClosing += (s, e) => judging = Ui.Get<bool>(form, "imagelock"); // after the program's own handler
            form.Close();
            Assert.False(judging);
            Assert.True(Ui.WaitFor(() => form.IsDisposed));
            // After closing, the predictor has no session and the imaging control has no live
            // thread left.
            Assert.False(predict.CheckSession());
            Assert.Null(Ui.Get<System.Threading.Thread>(Camera, "live"));
        }
    }
}
