/*
 * Exercises AisvinoPredictor against generated model files and synthetic bitmaps from TestData.
 * Loaded builds a predictor on the first device the predictor lists and asserts that a session
 * exists, so each later test starts from a working model; callers dispose it with using. The tests
 * cover device listing and refused loads, the fields read back for each of the five result types,
 * drawing of results, per-category thresholds, image helpers, and the statuses reported for empty
 * input and for a predictor with no model.
 */
using System.Collections.Generic;
using System.Drawing;
using Xunit;

namespace Dravator.Tests
{
    public class AisvinoPredictorTests
    {
        /// <summary>
        /// Each entry gives a name, three colour components and a threshold: the asserts below read
        /// red back as Color.FromArgb(255, 0, 0) and blue's threshold as 0.2.
        /// </summary>
        static readonly string[] RedAndBlue = { "red,255,0,0,0.2", "blue,0,0,255,0.2" };

        static AisvinoPredictor Loaded(string type, params string[] categories)
        {
            var predict = new AisvinoPredictor();
            predict.LoadModel(TestData.Model(type, categories), new List<int> { predict.GetDevices().DeviceList[0].Id });
            Assert.True(predict.CheckSession());
            return predict;
        }

        [Fact]
        public void GetDevicesListsTheCpuAndLoadModelRefusesOtherIds()
        {
            using (var predict = new AisvinoPredictor())
            {
                var devices = predict.GetDevices();
                var cpu = Assert.Single(devices.DeviceList);
                // The only device is the CPU with id 0, so the load with id 1 that follows is
                // expected to leave no session.
                Assert.Equal((0, true), (cpu.Id, cpu.Supported));
                Assert.False(string.IsNullOrEmpty(cpu.Name));

                string model = TestData.Model("Segmentation", RedAndBlue);
                predict.LoadModel(model, new List<int> { 1 });
                Assert.False(predict.CheckSession());
                // A missing file also leaves no session, and the next load with the same predictor
                // still succeeds, so a failed load does not block later ones.
                predict.LoadModel("/nonexistent/model.ditox", new List<int> { 0 });
                Assert.False(predict.CheckSession());
                predict.LoadModel(model, new List<int> { 0 });
                Assert.True(predict.CheckSession());
                Assert.True(predict.GetModelInfo(out AisvinoPredictor.AisvModelInfo info));
                Assert.Equal((AisvinoPredictor.ModelType.Segmentation, "TestProject", "TestTask", "2.1", AisvinoPredictor.ModeType.FAST),
                    (info.ModelType, info.ProjectName, info.TaskName, info.ProjectVersion, info.ModeType));
                Assert.True(predict.GetCategoryInfo(out AisvinoPredictor.AisvCategoryInfo categories));
                Assert.Equal(("blue", 0.2f), (categories.CategoryList[1].Name, categories.CategoryList[1].Threshold));
                Assert.False(predict.CheckDongle());
            }
        }

        [Fact] // the packed layout read back for every result type
        public void PredictReadsEveryPackedResultType()
        {
            // On an 80 by 60 grey image (4800 pixels) red covers 40 by 30, 1200 pixels or 25%, and
            // blue covers 20 by 10 at (50, 40), 200 pixels.
            using (var bitmap = TestData.Image(80, 60, Color.Gray, (new Rectangle(0, 0, 40, 30), Color.Red), (new Rectangle(50, 40, 20, 10), Color.Blue)))
            {
                using (var predict = Loaded("Classification", RedAndBlue))
                {
                    var cls = predict.Predict(predict.ConvertBitmapToImage(bitmap)).classificationInfo;
                    // The probability is red's area share as a percentage: 1200 * 100 / 4800 = 25.
                    Assert.Equal((0, "red", 25f, Color.FromArgb(255, 0, 0)), (cls.CategoryID, cls.Name, cls.Prob, cls.Color));
                }
                using (var predict = Loaded("AnomalyDetection", "good,128,128,128,0", "flaw,0,0,255,0.5"))
                {
                    var ano = predict.Predict(predict.ConvertBitmapToImage(bitmap)).anomalydetectionInfo;
                    Assert.Equal((0, "good"), (ano.CategoryID, ano.Name));
                    // 200 * 100 / 4800 is about 4.167, the blue area's share, compared to three
                    // decimal places.
                    Assert.Equal(200f * 100 / (80 * 60), ano.Score, 3);
                    // Index 40 * 80 + 50 is row 40, column 50, the top-left pixel of the blue box,
                    // which the one-channel mask marks 255.
                    Assert.Equal((80, 60, 1, (byte)255), (ano.Mask.Width, ano.Mask.Height, ano.Mask.Channel, ano.Mask.Data[40 * 80 + 50]));
                }
                using (var predict = Loaded("Segmentation", RedAndBlue))
                {
                    var seg = predict.Predict(predict.ConvertBitmapToImage(bitmap)).segmentationInfo;
                    Assert.Equal("red", Assert.Single(seg.CategoryList).Name);
                    // The category list holds red only, yet the mask still labels blue's pixels 2,
                    // red's 1, and the grey bottom-left pixel (row 59, column 0) 0.
                    Assert.Equal((1, 2, 0), (seg.Mask.Data[0], seg.Mask.Data[40 * 80 + 50], seg.Mask.Data[59 * 80]));
                }
                using (var predict = Loaded("ObjectDetection", RedAndBlue))
                {
                    var result = predict.Predict(predict.ConvertBitmapToImage(bitmap)).objectdetectionInfo;
                    Assert.Equal(2, result.Size);
                    var blue = result.ResultList[1];
                    Assert.Equal(("blue", 1, 50f, 40f, 20f, 10f, Color.FromArgb(0, 0, 255)), (blue.Name, blue.CategoryID, blue.TopLeftX, blue.TopLeftY, blue.Width, blue.Height, blue.Color));
                }
                using (var predict = Loaded("OrientedObjectDetection", RedAndBlue))
                {
                    var result = predict.Predict(predict.ConvertBitmapToImage(bitmap)).orientedobjectdetectionInfo;
                    var blue = result.ResultList[1];
                    // The centre is that of the pixel ranges 50 to 69 and 40 to 49: 50 + 19 / 2 =
                    // 59.5 and 40 + 9 / 2 = 44.5.
                    Assert.Equal(("blue", 59.5f, 44.5f, 20f, 10f, 0), (blue.Name, blue.CenterX, blue.CenterY, blue.Width, blue.Height, blue.Angle));
                }
            }
        }

        [Fact] // visualising, images and settings on this wrapper
        public void VisualizeImagesAndSettings()
        {
            using (var predict = Loaded("ObjectDetection", RedAndBlue))
            using (var bitmap = TestData.Image(40, 40, Color.Gray, (new Rectangle(10, 10, 20, 20), Color.Blue)))
            {
                var image = predict.ConvertBitmapToImage(bitmap);
                var result = predict.Predict(image);
                using (var drawn = predict.ConvertImageToBitmap(predict.VisualizeResult(image, result)))
                {
                    Assert.Equal(Color.Blue.ToArgb(), drawn.GetPixel(8, 20).ToArgb()); // the outline two pixels outside the box
                    // The pixel between the outline and the box stays grey, so the outline is one
                    // pixel wide.
                    Assert.Equal(Color.Gray.ToArgb(), drawn.GetPixel(9, 20).ToArgb());
                }
                // A threshold of 1.1 is above any probability, so the only object in this image,
                // blue, is no longer reported.
                Assert.True(predict.SetCategoryThreshold(1, 1.1f));
                Assert.Equal(0, predict.Predict(image).objectdetectionInfo.Size);
                // Index 5 lies beyond the two categories, so the call fails.
                Assert.False(predict.SetCategoryThreshold(5, 0.1f));
                // 2 by 2 pixels with 4 channels give 16 bytes at 8 bits and twice that, 32, at 16
                // bits.
                Assert.Equal(16, predict.CreateEmptyImage(2, 2, 4, AisvinoPredictor.ImageDepth.ImageDepthUint8).Data.Length);
                Assert.Equal(32, predict.CreateEmptyImage(2, 2, 4, AisvinoPredictor.ImageDepth.ImageDepthUint16).Data.Length);
                // An unreadable file gives an image with null Data rather than an exception.
                Assert.Null(predict.ReadImage("/nonexistent.png").Data);
                // failures are not reported as successes
                Assert.Equal(AisvinoPredictor.AisvStatus.AisvEmptyData, predict.Predict(new AisvinoPredictor.AisvImage()).predict_status);
                using (var unloaded = new AisvinoPredictor())
                {
                    Assert.Equal(AisvinoPredictor.AisvStatus.AisvNotLoaded, unloaded.Predict(image).predict_status);
                }
            }
        }
    }
}
