/*
 * Runs one prediction from the command line with the AisvinoPredictor wrapper: it lists the
 * inference devices, loads the model on the first one listed, prints model metadata, predicts on
 * the image and saves the visualised result. Exit codes are 2 for bad usage, 1 when the model or
 * image fails to load, and 0 on success, and the using block disposes the predictor on each of
 * these paths.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using Dravator;

// Lists the inference devices, loads a model on the first one, predicts on an image file and
// writes the visualised result as PNG. Usage: AisvinoExample.exe MODEL IMAGE OUTPUT.png
class Program
{
    static int Main(string[] args)
    {
        // Arguments after the third are ignored.
        if (args.Length < 3)
        {
            Console.WriteLine("usage: AisvinoExample.exe MODEL IMAGE OUTPUT.png");
            return 2;
        }
        using (AisvinoPredictor predict = new AisvinoPredictor())
        {
            AisvinoPredictor.DeviceInfo devices = predict.GetDevices();
            foreach (AisvinoPredictor.DeviceItem device in devices.DeviceList)
            {
                Console.WriteLine($"device {device.Id}: {device.Name} supported={device.Supported}");
            }
            // The first listed device is used whatever its Supported flag says, and the model is
            // loaded on that single device id.
            predict.LoadModel(args[0], new List<int> { devices.DeviceList[0].Id });
            if (!predict.CheckSession())
            {
                Console.WriteLine("model not loaded: " + args[0]);
                return 1;
            }
            predict.GetModelInfo(out AisvinoPredictor.AisvModelInfo info);
            Console.WriteLine($"model: {info.ModelType} project={info.ProjectName} task={info.TaskName}");

            AisvinoPredictor.AisvImage image = predict.ReadImage(args[1]);
            if (image.Data == null)
            {
                Console.WriteLine("image not read: " + args[1]);
                return 1;
            }
            AisvinoPredictor.AisvPredictInfo result = predict.Predict(image);
            // All five result sections are printed whatever the model type, because nothing here
            // switches on info.ModelType to choose among them.
            Console.WriteLine($"status: {result.predict_status}");
            Console.WriteLine($"classification: {result.classificationInfo.Name} [{result.classificationInfo.Prob:0.##}%]");
            Console.WriteLine($"anomaly: {result.anomalydetectionInfo.Name} score={result.anomalydetectionInfo.Score:0.##}%");
            foreach (AisvinoPredictor.AisvCategoryItem item in result.segmentationInfo.CategoryList)
                Console.WriteLine("segment: " + item.Name);
            foreach (AisvinoPredictor.ObjectDetectionItem item in result.objectdetectionInfo.ResultList)
                Console.WriteLine($"object: {item.Name} prob={item.Prob:0.##} x={item.TopLeftX} y={item.TopLeftY} w={item.Width} h={item.Height}");
            foreach (AisvinoPredictor.OrientedObjectDetectionItem item in result.orientedobjectdetectionInfo.ResultList)
                Console.WriteLine($"oriented: {item.Name} cx={item.CenterX:0.#} cy={item.CenterY:0.#} w={item.Width:0.#} h={item.Height:0.#} angle={item.Angle}");

            // The visualised image is converted and saved in one step. Only the bitmap is
            // disposed, and the format is fixed to PNG whatever the output name's extension.
            using (var bitmap = predict.ConvertImageToBitmap(predict.VisualizeResult(image, result)))
            {
                bitmap.Save(args[2], ImageFormat.Png);
            }
            Console.WriteLine("written: " + args[2]);
        }
        return 0;
    }
}
