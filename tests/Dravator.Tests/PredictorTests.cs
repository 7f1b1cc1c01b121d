/*
 * Tests Predictor on small model files from TestData.Model and synthetic bitmaps from
 * TestData.Image, where coloured areas decide each prediction. A model is given as a type plus
 * category strings read as name, red, green, blue and threshold. Each category's index follows its
 * order in the list. Loaded loads a model and asserts that a session exists. The tests cover
 * loading and failed loads, the result of each model type, drawing results, bitmap conversion,
 * thresholds, logging, the fast anomaly mode and the dongle check.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace Dravator.Tests
{
    public class PredictorTests
    {
        /// <summary>
        /// Pure red is "part" at index 0 and pure blue is "hole" at index 1, both with threshold
        /// 0.5.
        /// </summary>
        static readonly string[] PartsAndHoles = { "part,255,0,0,0.5", "hole,0,0,255,0.5" };

        /// <summary>
        /// Asserts that a session exists, so every test built on Loaded starts from a good load.
        /// </summary>
        static Predictor Loaded(string type, params string[] categories)
        {
            var predict = new Predictor();
            predict.LoadModel(TestData.Model(type, categories), true, 0);
            Assert.True(predict.CheckSession());
            return predict;
        }

        [Fact]
        public void LoadModelReadsInfoAndCategories()
        {
            using (var predict = Loaded("ObjectDetection", PartsAndHoles))
            {
                Assert.True(predict.GetModelInfo(out Predictor.AisvModelInfo info));
                Assert.Equal(Predictor.ModelType.ObjectDetection, info.ModelType);
                Assert.Equal(Predictor.AisvStatus.AisvSuccess, info.ModelStatus);
                Assert.Equal(("TestProject", "TestTask", "2.1", Predictor.ModeType.Fast), (info.ProjectName, info.TaskName, info.ProjectVersion, info.ModeType));
                Assert.True(predict.GetCategoryInfo(out Predictor.AisvCategoryInfo categories));
                Assert.Equal(2, categories.Size);
                Assert.Equal("hole", categories.CategoryList[1].Name);
                Assert.Equal(1, categories.CategoryList[1].Index);
                Assert.Equal(Color.FromArgb(0, 0, 255), categories.CategoryList[1].Color);
                Assert.Equal(0.5f, categories.CategoryList[1].Threshold);
            }
        }

        [Fact]
        public void MissingOrUnreadableModelLeavesNoSession()
        {
            using (var predict = new Predictor())
            {
                // A path that does not exist leaves no session, and GetModelInfo then reports
                // false.
                predict.LoadModel("/nonexistent/model.ditox", false, 0);
                Assert.False(predict.CheckSession());
                Assert.False(predict.GetModelInfo(out _));
                // An unknown model type also leaves no session.
                predict.LoadModel(TestData.Model("Unknown", PartsAndHoles), false, 0);
                Assert.False(predict.CheckSession());
                // A failed reload clears a session that a good load had set.
                predict.LoadModel(TestData.Model("Classification", PartsAndHoles), false, 0);
                Assert.True(predict.CheckSession());
                predict.LoadModel("/nonexistent/model.ditox", false, 0);
                Assert.False(predict.CheckSession());
            }
        }

        [Fact]
        public void PredictFindsObjectsFromTheImage()
        {
            using (var predict = Loaded("ObjectDetection", PartsAndHoles))
            using (var bitmap = TestData.Image(100, 80, Color.Gray, (new Rectangle(10, 20, 30, 10), Color.Red), (new Rectangle(60, 40, 20, 20), Color.Blue), (new Rectangle(90, 0, 3, 3), Color.Red)))
            {
                var result = predict.Predict(predict.ConvertBitmapToImage(bitmap));
                Assert.Equal(Predictor.AisvStatus.AisvSuccess, result.predict_status);
                Assert.Equal(2, result.objectdetectionInfo.Size); // the 3x3 speck is under the minimum region
                var part = result.objectdetectionInfo.ResultList[0];
                // The box matches the drawn rectangle exactly, and a solid colour gives
                // probability 1.
                Assert.Equal(("part", 10f, 20f, 30f, 10f, 1f), (part.Name, part.TopLeftX, part.TopLeftY, part.Width, part.Height, part.Prob));
                Assert.Equal(Color.FromArgb(255, 0, 0), part.Color);
                Assert.Equal("hole", result.objectdetectionInfo.ResultList[1].Name);
            }
        }

        [Fact]
        public void PredictGivesTheResultsOfEachModelType()
        {
            // A 100x100 gray image whose top 30 rows are red, so it is 70% gray and 30% red.
            using (var bitmap = TestData.Image(100, 100, Color.Gray, (new Rectangle(0, 0, 100, 30), Color.Red)))
            {
                using (var predict = Loaded("Classification", "OK,128,128,128,0.5", "NG,255,0,0,0.5"))
                {
                    var cls = predict.Predict(predict.ConvertBitmapToImage(bitmap)).classificationInfo;
                    // Gray is (128,128,128) and matches "OK", which covers 70%. Prob is a
                    // percentage.
                    Assert.Equal((0, "OK", 70f), (cls.CategoryID, cls.Name, cls.Prob));
                }
                using (var predict = Loaded("AnomalyDetection", "good,128,128,128,0", "flaw,255,0,0,0.25"))
                {
                    var ano = predict.Predict(predict.ConvertBitmapToImage(bitmap)).anomalydetectionInfo;
                    // "flaw" covers 30%, above its 0.25 threshold, so it wins with score 30. The
                    // mask is 255 on the red first row and 0 on the gray last row.
                    Assert.Equal((1, "flaw", 30f), (ano.CategoryID, ano.Name, ano.Score));
                    Assert.Equal((255, 0), (ano.Mask.Data[0], ano.Mask.Data[99 * 100]));
                }
                using (var predict = Loaded("Segmentation", "rust,255,0,0,0.5", "wall,128,128,128,0.5"))
                {
                    var seg = predict.Predict(predict.ConvertBitmapToImage(bitmap)).segmentationInfo;
                    Assert.Equal(1, seg.CategorySize); // rust covers 30%, under its threshold
                    Assert.Equal("wall", seg.CategoryList[0].Name);
                    // Mask pixels carry the category index plus one (rust 0 becomes 1, wall 1
                    // becomes 2). Rust pixels keep their label even though rust dropped out of the
                    // list.
                    Assert.Equal((1, 2), (seg.Mask.Data[0], seg.Mask.Data[99 * 100]));
                }
            }
        }

        [Fact]
        public void OrientedDetectionMeasuresRotatedRegions()
        {
            using (var predict = Loaded("OrientedObjectDetection", PartsAndHoles))
            using (var bitmap = new Bitmap(100, 100, PixelFormat.Format24bppRgb))
            {
                // Draws a red 60x16 bar rotated 45 degrees about the centre (50,50). The ranges
                // below allow for the pixel edges of a rotated fill.
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.Gray);
                    g.TranslateTransform(50, 50);
                    g.RotateTransform(45);
                    g.FillRectangle(Brushes.Red, -30, -8, 60, 16);
                }
                var item = Assert.Single(predict.Predict(predict.ConvertBitmapToImage(bitmap)).orientedobjectdetectionInfo.ResultList);
                Assert.Equal("part", item.Name);
                Assert.InRange(item.Angle, 43, 47);
                Assert.InRange(item.CenterX, 48, 52);
                Assert.InRange(item.Width, 56, 64);
                Assert.InRange(item.Height, 14, 20);
            }
        }

        [Fact]
        public void VisualizeResultDrawsOnACopy()
        {
            using (var predict = Loaded("Classification", "OK,0,255,0,0.5", "NG,255,0,0,0.5"))
            using (var bitmap = TestData.Image(60, 40, Color.Red))
            {
                var image = predict.ConvertBitmapToImage(bitmap);
                // VisualizeResult returns new pixel data of the same size, leaving the input
                // buffer in place.
                var drawn = predict.VisualizeResult(image, predict.Predict(image));
                Assert.Equal((60, 40, 3), (drawn.Width, drawn.Height, drawn.Channel));
                Assert.NotSame(image.Data, drawn.Data);
                using (var result = predict.ConvertImageToBitmap(drawn))
                {
                    // A red frame is judged NG, so the border is drawn in NG's red.
                    Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), result.GetPixel(0, 0).ToArgb()); // NG border
                }
                // Drawing the lime frame's OK result onto the red image gives a green border,
                // while the source image's first pixel stays red.
                drawn = predict.VisualizeResult(image, predict.Predict(predict.ConvertBitmapToImage(TestData.Image(60, 40, Color.Lime))));
                Assert.Equal(new byte[] { 0, 255, 0 }, new[] { drawn.Data[0], drawn.Data[1], drawn.Data[2] });
                Assert.Equal(new byte[] { 255, 0, 0 }, new[] { image.Data[0], image.Data[1], image.Data[2] });
            }
        }

        [Theory]
        [InlineData(PixelFormat.Format8bppIndexed, 1)]
        [InlineData(PixelFormat.Format24bppRgb, 3)]
        [InlineData(PixelFormat.Format32bppArgb, 4)]
        public void BitmapsRoundTrip(PixelFormat format, int channel)
        {
            using (var predict = new Predictor())
            using (var bitmap = new Bitmap(5, 3, format))
            {
                // Each byte gets a distinct value (i*7+1), so swapped or shifted channels show up.
                // The buffer is sized by stride, so any row padding is filled too.
                var data = bitmap.LockBits(new Rectangle(0, 0, 5, 3), ImageLockMode.WriteOnly, format);
                var bytes = new byte[data.Stride * 3];
                for (int i = 0; i < bytes.Length; i++) bytes[i] = (byte)(i * 7 + 1);
                System.Runtime.InteropServices.Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
                bitmap.UnlockBits(data);

                var image = predict.ConvertBitmapToImage(bitmap);
                // The image keeps no row padding, so its data is width times height times
                // channels.
                Assert.Equal((5, 3, channel, 5 * 3 * channel), (image.Width, image.Height, image.Channel, image.Data.Length));
                if (channel > 1) Assert.Equal((bytes[2], bytes[1], bytes[0]), (image.Data[0], image.Data[1], image.Data[2])); // BGR to RGB
                using (var back = predict.ConvertImageToBitmap(image))
                {
                    Assert.Equal(format, back.PixelFormat);
                    // Converting back and again must give the same bytes, so the round trip loses
                    // nothing in any of the three formats.
                    Assert.Equal(image.Data, predict.ConvertBitmapToImage(back).Data);
                }
            }
        }

        [Fact]
        public void ReadImageAndCreateEmptyImage()
        {
            using (var predict = new Predictor())
            using (var bitmap = TestData.Image(7, 5, Color.FromArgb(10, 20, 30)))
            {
                // A unique temporary name keeps parallel runs from reading each other's file.
                string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
                bitmap.Save(path, ImageFormat.Png);
                // Channel order is red, green, blue, as the colour (10,20,30) comes back in that
                // order.
                var image = predict.ReadImage(path);
                Assert.Equal((7, 5), (image.Width, image.Height));
                Assert.Equal(new byte[] { 10, 20, 30 }, new[] { image.Data[0], image.Data[1], image.Data[2] });
                // A missing file gives an image with null Data instead of an exception.
                Assert.Null(predict.ReadImage(path + ".missing").Data);

                var empty = predict.CreateEmptyImage(4, 3, 3, Predictor.ImageDepth.ImageDepthUint8);
                // 4 x 3 x 3 one-byte values give 36 bytes, all zero.
                Assert.Equal(36, empty.Data.Length);
                Assert.All(empty.Data, b => Assert.Equal(0, b));
                Assert.Equal(72, predict.CreateEmptyImage(4, 3, 3, Predictor.ImageDepth.ImageDepthUint16).Data.Length); // two bytes a value
            }
        }

        [Fact]
        public void EmptyOrUnsupportedImagesGiveNoResult()
        {
            using (var predict = Loaded("Classification", "OK,0,255,0,0.5"))
            {
                // A default image has no data, so the status is AisvEmptyData and the
                // classification name is left null.
                var result = predict.Predict(new Predictor.AisvImage());
                Assert.Null(result.classificationInfo.Name);
                Assert.Equal(Predictor.AisvStatus.AisvEmptyData, result.predict_status);
                Assert.Null(predict.VisualizeResult(new Predictor.AisvImage(), result).Data);
                // Two channels are not a supported bitmap layout, so conversion gives null. A null
                // bitmap gives an image with null Data.
                Assert.Null(predict.ConvertImageToBitmap(new Predictor.AisvImage { Width = 1, Height = 1, Channel = 2, Data = new byte[2] }));
                Assert.Null(predict.ConvertBitmapToImage(null).Data);
            }
            // After Dispose, Predict reports AisvNotLoaded instead of failing.
            var disposed = new Predictor();
            disposed.Dispose();
            Assert.Equal(Predictor.AisvStatus.AisvNotLoaded, disposed.Predict(new Predictor.AisvImage()).predict_status);
            using (var unloaded = new Predictor()) // the native predict fails without a model
            using (var bitmap = TestData.Image(4, 4, Color.Lime))
            {
                Assert.Equal(Predictor.AisvStatus.AisvNotLoaded, unloaded.Predict(unloaded.ConvertBitmapToImage(bitmap)).predict_status);
            }
        }

        [Fact]
        public void ThresholdChangesLaterResults()
        {
            using (var predict = Loaded("Classification", "OK,0,255,0,0.5", "NG,255,0,0,0.5"))
            using (var bitmap = TestData.Image(10, 10, Color.Lime, (new Rectangle(0, 0, 10, 4), Color.Red)))
            {
                var image = predict.ConvertBitmapToImage(bitmap);
                Assert.Equal("OK", predict.Predict(image).classificationInfo.Name);
                // Raising OK's threshold to 0.9 puts its 60% below the bar. NG's 40% is also under
                // 0.5, so no class wins: the ID is -1 and the name is empty.
                Assert.True(predict.SetCategoryThreshold(0, 0.9f));
                var cls = predict.Predict(image).classificationInfo;
                Assert.Equal((-1, ""), (cls.CategoryID, cls.Name));
                predict.GetCategoryInfo(out Predictor.AisvCategoryInfo categories);
                Assert.Equal(0.9f, categories.CategoryList[0].Threshold);
                // With two categories, only indices 0 and 1 are accepted.
                Assert.False(predict.SetCategoryThreshold(2, 0.1f));
                Assert.False(predict.SetCategoryThreshold(-1, 0.1f));
            }
        }

        [Fact]
        public void SaveLogWritesIntoTheLogFolder()
        {
            // A fresh temporary folder, so the log count below sees only this run.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (var predict = new Predictor(folder))
            using (var bitmap = TestData.Image(4, 4, Color.Lime))
            {
                predict.LoadModel(TestData.Model("Classification", "OK,0,255,0,0.5"), false, 0);
                predict.SetConfigFile(folder);
                var image = predict.ConvertBitmapToImage(bitmap);
                predict.Predict(image);
                // Logging is off until SaveLog(true), so the first prediction writes nothing.
                Assert.False(File.Exists(Path.Combine(folder, "predictor.log")));
                predict.SaveLog(true);
                predict.Predict(image);
                predict.Predict(image);
                // One line per prediction: only the two predictions after SaveLog are logged.
                Assert.Equal(2, File.ReadAllLines(Path.Combine(folder, "predictor.log")).Length);
            }
        }

        [Fact]
        public void AnoFastModeScoresEverySecondRow()
        {
            using (var predict = Loaded("AnomalyDetection", "good,128,128,128,0", "flaw,255,0,0,0.5"))
            using (var bitmap = TestData.Image(10, 10, Color.Gray))
            {
                // Rows 1, 3, 5, 7 and 9 are red, half of the rows, so the full score is 50.
                for (int y = 1; y < 10; y += 2)
                    for (int x = 0; x < 10; x++) bitmap.SetPixel(x, y, Color.Red);
                var image = predict.ConvertBitmapToImage(bitmap);
                Assert.Equal(50f, predict.Predict(image).anomalydetectionInfo.Score);
                // Fast mode scores every second row. On this image those are the gray rows, so the
                // score drops to 0 and the verdict is "good".
                predict.EnableAnoFastMode(true);
                var ano = predict.Predict(image).anomalydetectionInfo;
                Assert.Equal((0f, "good"), (ano.Score, ano.Name));
            }
        }

        [Fact]
        public void CheckDongleAnswersFalseWithoutADongle()
        {
            using (var predict = Loaded("Classification", "OK,0,255,0,0.5"))
            {
                // No dongle is attached where these tests run, so the check answers false even
                // with a model loaded.
                Assert.False(predict.CheckDongle());
            }
        }
    }
}
