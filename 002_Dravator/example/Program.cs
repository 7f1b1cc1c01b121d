/*
 * Runs one prediction from the command line with the Predictor wrapper: the model is loaded and
 * checked, its metadata printed, the image read and predicted, and the result drawn onto the image
 * and saved. The using block disposes the predictor on every return path. Exit codes are 2 for bad
 * usage, 1 when the model or image fails to load, and 0 on success.
 */
using System;
using System.Drawing.Imaging;
using Dravator;

// Loads a model, prints its info and categories, predicts on an image file and writes the
// visualised result as PNG. Usage: DravatorExample.exe MODEL IMAGE OUTPUT.png
class Program
{
    static int Main(string[] args)
    {
        // Arguments after the third are ignored.
        if (args.Length < 3)
        {
            Console.WriteLine("usage: DravatorExample.exe MODEL IMAGE OUTPUT.png");
            return 2;
        }
        using (Predictor predict = new Predictor())
        {
            predict.LoadModel(args[0], false, 0);
            // A model that failed to load is caught here, by CheckSession reporting no session,
            // before any metadata query is made.
            if (!predict.CheckSession())
            {
                Console.WriteLine("model not loaded: " + args[0]);
                return 1;
            }
            predict.GetModelInfo(out Predictor.AisvModelInfo info);
            Console.WriteLine($"model: {info.ModelType} status={info.ModelStatus} project={info.ProjectName} task={info.TaskName} version={info.ProjectVersion} mode={info.ModeType}");
            predict.GetCategoryInfo(out Predictor.AisvCategoryInfo categories);
            foreach (Predictor.AisvCategoryItem item in categories.CategoryList)
            {
                Console.WriteLine($"category {item.Index}: {item.Name} colour={item.Color.R},{item.Color.G},{item.Color.B} threshold={item.Threshold}");
            }

            Predictor.AisvImage image = predict.ReadImage(args[1]);
            // A null Data array is how an unreadable image is detected, so Predict is never called
            // with it.
            if (image.Data == null)
            {
                Console.WriteLine("image not read: " + args[1]);
                return 1;
            }
            Console.WriteLine($"image: {image.Width}x{image.Height}x{image.Channel}");
            Predictor.AisvPredictInfo result = predict.Predict(image);
            Console.WriteLine("status: " + result.predict_status);
            // Only the result member that matches the model's type is printed. A type not listed
            // here prints nothing beyond the status line, but it is still visualised and saved.
            switch (info.ModelType)
            {
                case Predictor.ModelType.Classification:
                    Console.WriteLine($"class: {result.classificationInfo.Name} [{result.classificationInfo.Prob:0.##}%]");
                    break;
                case Predictor.ModelType.AnomalyDetection:
                    Console.WriteLine($"anomaly: {result.anomalydetectionInfo.Name} score={result.anomalydetectionInfo.Score:0.##}%");
                    break;
                case Predictor.ModelType.Segmentation:
                    foreach (Predictor.AisvCategoryItem item in result.segmentationInfo.CategoryList)
                        Console.WriteLine("segment: " + item.Name);
                    break;
                case Predictor.ModelType.ObjectDetection:
                    foreach (Predictor.ObjectDetectionItem item in result.objectdetectionInfo.ResultList)
                        Console.WriteLine($"object: {item.Name} prob={item.Prob:0.##} x={item.TopLeftX} y={item.TopLeftY} w={item.Width} h={item.Height}");
                    break;
                case Predictor.ModelType.OrientedObjectDetection:
                    foreach (Predictor.OrientedObjectDetectionItem item in result.orientedobjectdetectionInfo.ResultList)
                        Console.WriteLine($"object: {item.Name} prob={item.Prob:0.##} cx={item.CenterX:0.#} cy={item.CenterY:0.#} w={item.Width:0.#} h={item.Height:0.#} angle={item.Angle}");
                    break;
            }

            Predictor.AisvImage drawn = predict.VisualizeResult(image, result);
            // The bitmap is disposed after saving. The format is fixed to PNG, so the output
            // name's extension does not choose it.
            using (var bitmap = predict.ConvertImageToBitmap(drawn))
            {
                bitmap.Save(args[2], ImageFormat.Png);
            }
            Console.WriteLine("written: " + args[2]);
        }
        return 0;
    }
}
