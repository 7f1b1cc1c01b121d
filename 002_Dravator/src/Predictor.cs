/*
 * Wraps a native inference library through P/Invoke. A Predictor owns one native instance handle:
 * the constructor creates it, Dispose or the finalizer destroys it, and each public method that
 * calls the library first tests that handle. Data crosses the boundary in two mirrored sets of
 * structs. The internal C-prefixed ones match native memory, with inline 32-byte strings and fixed
 * 256-entry arrays; the public ones use List, Color and byte arrays, and constructors on each side
 * convert between them. Predict copies the caller's image into unmanaged memory, lets the library
 * fill a result block, converts that block to managed data and frees both, while VisualizeResult
 * sends such a result back the other way.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Imaging;

namespace Dravator
{
    /// \class Predictor
    /// \brief 推理实例
    /// \details 使用API首先需要创建推理实例，然后加载模型，进行推理
    public class Predictor : IDisposable
    {
        /// <summary>
        /// The leading ./ makes this a relative path, so where the library is found depends on the
        /// current directory of the process rather than on this assembly's location.
        /// </summary>
        private const string m_strLibraryName = "./libxditk_aisv_predictor.dll";
        /// <summary>
        /// Set only by LoadModel from the native return value, and cleared by Dispose; Predict does
        /// not consult it before calling into the library.
        /// </summary>
        private bool m_bCheckSession; /// 是否已经加载模型
        /// <summary>
        /// IntPtr.Zero after Dispose, or if the native create call returned null; every wrapper
        /// method tests for zero and falls back to a default result instead of calling in.
        /// </summary>
        private IntPtr m_PredictWrapper; /// 推理实例


        #region API Functions
        /// <summary>
        /// Default marshalling applies to every import here: string parameters go out as ANSI C
        /// strings and bool as a four-byte Win32 BOOL, so the native signatures must use those
        /// types.
        /// </summary>
        [DllImport(m_strLibraryName, EntryPoint = "AisvPredictorCreate")]
        private static extern IntPtr create_instance();
        [DllImport(m_strLibraryName, EntryPoint = "AisvPredictorCreateWithLogFolder")]
        private static extern IntPtr create_instance_with_log_folder(string str_log_folder);
        [DllImport(m_strLibraryName, EntryPoint = "AisvPredictorDestroy")]
        private static extern bool destroy_instance(IntPtr predict_instance);
        [DllImport(m_strLibraryName, EntryPoint = "AisvPredictorLoadModel")]
        private static extern bool load_model(IntPtr predict_instance, string model_path, bool useGPU, int nGPUIndex);
        [DllImport(m_strLibraryName, EntryPoint = "AisvPredictorSetConfigFile")]
        private static extern bool set_config_file(IntPtr predict_instance, string strCudartFilePath);
        [DllImport(m_strLibraryName, EntryPoint = "AisvPredictorPredict")]
        private static extern bool predict(IntPtr predict_instance, IntPtr image, IntPtr predictInfo);
        [DllImport(m_strLibraryName, EntryPoint = "AisvPredictorVisualizeResult")]
        private static extern CImage visualize_result(IntPtr predict_instance, IntPtr image, IntPtr predictInfo, bool show_text);
        [DllImport(m_strLibraryName, EntryPoint = "AisvPredictorGetModelInfo")]
        private static extern bool get_model_info(IntPtr predict_instance, IntPtr model_info);
        [DllImport(m_strLibraryName, EntryPoint = "AisvPredictorGetCategoryInfo")]
        private static extern bool get_category_info(IntPtr predict_instance, IntPtr category_info);
        [DllImport(m_strLibraryName, EntryPoint = "AisvPredictorCheckSession")]
        private static extern bool check_session(IntPtr predict_instance);
        [DllImport(m_strLibraryName, EntryPoint = "AisvPredictorCheckDongle")]
        private static extern bool check_dongle(IntPtr predict_instance);
        [DllImport(m_strLibraryName, EntryPoint = "AisvPredictorReadImage")]
        private static extern CImage read_image(IntPtr predict_instance, string img_path);
        [DllImport(m_strLibraryName, EntryPoint = "FreeImage")]
        private static extern bool free_image(IntPtr ptr_Image);
        [DllImport(m_strLibraryName, EntryPoint = "FreePredictInfo")]
        private static extern bool free_predictinfo(IntPtr ptr_c_PredictInfo);
        [DllImport(m_strLibraryName, EntryPoint = "AisvPredictorSaveLog")]
        private static extern void save_log(IntPtr predict_instance, bool bSaveLog);
        [DllImport(m_strLibraryName, EntryPoint = "CreateEmptyImage")]
        private static extern CImage create_empty_image(int w, int h, int c, int depth);
        [DllImport(m_strLibraryName, EntryPoint = "AisvPredictorSetCategoryThreshold")]
        private static extern bool set_category_threshold(IntPtr predict_instance, int index, float threshold);

        [DllImport(m_strLibraryName, EntryPoint = "AisvPredictorEnableAnoFastMode")]
        private static extern void enable_ano_fast_mode(IntPtr predict_instance, bool ano_fastmode);

        [DllImport(m_strLibraryName, EntryPoint = "FreeCudaResource")]
        private static extern bool release_cuda_resource(IntPtr predict_instance);
        #endregion

        #region API Struct
        /// <summary>
        /// Channels are ints here, while System.Drawing.Color uses bytes; converting back through
        /// Color.FromArgb throws ArgumentException if any value lies outside 0 to 255.
        /// </summary>
        internal struct CColor
        {
            public int R;
            public int G;
            public int B;
        }

        /// <summary>
        /// Sequential header copied byte for byte by StructureToPtr and PtrToStructure, so field
        /// order and types must match the native layout exactly. data points either at a buffer
        /// from ConvertImage2CImage, released with FreeImage, or at one the library owns, released
        /// with FreeNativeImage; the two must never be swapped.
        /// </summary>
        internal struct CImage
        {
            /// width
            public int w;
            /// height
            public int h;
            /// channel
            public int c;

            /// <summary>
            /// Marshalled as a four-byte int, the enum's underlying type.
            /// </summary>
            public ImageDepth imageDepth;
            /// buffer
            public IntPtr data;
        }

        /// <summary>
        /// A default instance, with null Data, is what the methods return on failure, and Predict,
        /// VisualizeResult and ConvertImageToBitmap check Data for null before using it.
        /// </summary>
        public struct AisvImage
        {
            /// width
            public int Width;
            /// height
            public int Height;
            /// channel
            public int Channel;

            public PixelFormat Format;
            /// buffer
            public byte[] Data;
        }

        /// <summary>
        /// The three strings are inline 32-byte character arrays, so a value longer than 31
        /// characters comes back cut short and null-terminated.
        /// </summary>
        internal struct CModelInfo
        {
            public int ModelType;
            public int ModelStatus;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string ProjectName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string TaskName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string ProjectVersion;
            public int ModeType;
            public IntPtr extra;
        }

        /// <summary>
        /// GetModelInfo fills this field by field, casting the native ints to the enums without
        /// range checks, so an unknown code shows up as an undefined enum value rather than an
        /// error.
        /// </summary>
        public struct AisvModelInfo
        {
            /// model type
            public ModelType ModelType;
            /// model status
            public AisvStatus ModelStatus;
            /// project name
            public string ProjectName;
            /// task name
            public string TaskName;
            /// project version
            public string ProjectVersion;
            /// mode type
            public ModeType ModeType;
            /// extra
            public byte[] Extra;
        }

        /// <summary>
        /// Native category entry whose Name is an inline 32-byte string, matching the layout of
        /// CAisvCategoryInfo's fixed array.
        /// </summary>
        internal struct CAisvCategoryItem
        {
            public int Index;
            /// <summary>
            /// 名称
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string Name;
            /// <summary>
            /// 颜色
            /// </summary>
            public CColor Color;
            /// <summary>
            /// 阈值
            /// </summary>
            public float Threshold;

            /// <summary>
            /// System.Drawing.Color channels are bytes, so they widen to int here without loss; a
            /// Name longer than 31 characters is cut when the struct is marshalled.
            /// </summary>
            public CAisvCategoryItem(AisvCategoryItem item)
            {
                Color.R = item.Color.R;
                Color.G = item.Color.G;
                Color.B = item.Color.B;
                Index = item.Index;
                Name = item.Name;
                Threshold = item.Threshold;
            }
        }
        /// <summary>
        /// A fixed block of 256 entries followed by the count, so only the first Size entries are
        /// meaningful and the rest stay zeroed.
        /// </summary>
        internal struct CAisvCategoryInfo
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public CAisvCategoryItem[] CategoryList;
            public int Size;
        }

        /// <summary>
        /// Managed form handed to callers by GetCategoryInfo and used as the category list of
        /// SegmentationInfo.
        /// </summary>
        public struct AisvCategoryItem
        {
            public int Index;
            /// <summary>
            /// 名称
            /// </summary>
            public string Name;
            /// <summary>
            /// 颜色
            /// </summary>
            public Color Color;
            /// <summary>
            /// 阈值
            /// </summary>
            public float Threshold;
            /// <summary>
            /// Color.FromArgb with three arguments yields an opaque color, alpha 255; for example
            /// native 255, 0, 0 gives opaque red.
            /// </summary>
            internal AisvCategoryItem(CAisvCategoryItem item)
            {
                Color = Color.FromArgb(item.Color.R, item.Color.G, item.Color.B);
                Index = item.Index;
                Name = item.Name;
                Threshold = item.Threshold;
            }
        }
        /// <summary>
        /// Size equals CategoryList.Count once GetCategoryInfo has filled it, because the loop adds
        /// exactly Size items.
        /// </summary>
        public struct AisvCategoryInfo
        {
            public List<AisvCategoryItem> CategoryList;
            public int Size;
        }

        /// <summary>
        /// Rotated box described by its center, size and an integer Angle; here Angle precedes
        /// Name, unlike the public struct, and the order matters for the native layout.
        /// </summary>
        internal struct COrientedObjectDetectionItem
        {
            public float Prob;
            public float Width;
            public float Height;
            public float CenterX;
            public float CenterY;
            public int CategoryID;
            public int Angle;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string Name;
            public CColor Color;
            public COrientedObjectDetectionItem(OrientedObjectDetectionItem item)
            {
                Prob = item.Prob;
                Width = item.Width;
                Height = item.Height;
                CenterX = item.CenterX;
                CenterY = item.CenterY;
                CategoryID = item.CategoryID;
                Angle = item.Angle;
                Name = item.Name;
                Color.R = item.Color.R;
                Color.G = item.Color.G;
                Color.B = item.Color.B;
            }
        };

        /// <summary>
        /// Fixed 256-slot result array plus count, mirrored by the public
        /// OrientedObjectDetectionInfo.
        /// </summary>
        internal struct COrientedObjectDetectionInfo
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public COrientedObjectDetectionItem[] ResultList;
            public int Size;
            /// <summary>
            /// Rebuilds the fixed array from the public list: with Size 3, slots 0 to 2 are copied
            /// and 3 to 255 stay zeroed. Size indexes ResultList directly, so a Size above the
            /// list's count or above 256 throws, while a default public struct with a null list and
            /// Size 0 converts to 256 empty slots.
            /// </summary>
            internal COrientedObjectDetectionInfo(OrientedObjectDetectionInfo info)
            {
                Size = info.Size;
                // Allocated at exactly 256 elements to match the ByValArray SizeConst used when
                // marshalling.
                ResultList = new COrientedObjectDetectionItem[256];
                for (int i = 0; i < Size; ++i)
                {
                    ResultList[i] = new COrientedObjectDetectionItem(info.ResultList[i]);
                }
            }
        };

        /// <summary>
        /// Segmentation result: a mask image plus the category table it refers to.
        /// </summary>
        internal struct CSegmentationInfo
        {
            /// <summary>
            /// 掩膜
            /// </summary>
            public CImage Mask;
            /// <summary>
            /// 检测类型数目，比如存在20种物体类型，该数设为20
            /// </summary>
            public int CategorySize;

            /// <summary>
            /// 检测类型描述
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public CAisvCategoryItem[] CategoryList;

            /// <summary>
            /// Converts a public result back to native form for VisualizeResult.
            /// ConvertImage2CImage allocates unmanaged memory for the mask whenever its Data is
            /// non-null, so FreePredictInfo must release it after the native call.
            /// </summary>
            public CSegmentationInfo(SegmentationInfo info)
            {
                Mask = ConvertImage2CImage(info.Mask);
                CategoryList = new CAisvCategoryItem[256];
                // Driven by info.CategorySize rather than the list's count; a CategorySize over
                // the list length or over 256 throws on indexing.
                for (int i = 0; i < info.CategorySize; ++i)
                {
                    AisvCategoryItem item = info.CategoryList[i];
                    var citem = new CAisvCategoryItem(item);
                    CategoryList[i] = citem;
                }
                CategorySize = info.CategorySize;

            }
        };


        /// <summary>
        /// Axis-aligned box given by its top-left corner, width and height.
        /// </summary>
        internal struct CObjectDetectionItem
        {
            public float Prob;
            public float Width;
            public float Height;
            public float TopLeftX;
            public float TopLeftY;
            public int CategoryID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string Name;
            public CColor Color;
            public CObjectDetectionItem(ObjectDetectionItem item)
            {
                CategoryID = item.CategoryID;
                Color.R = item.Color.R;
                Color.G = item.Color.G;
                Color.B = item.Color.B;
                Height = item.Height;
                Name = item.Name;
                Prob = item.Prob;
                TopLeftX = item.TopLeftX;
                TopLeftY = item.TopLeftY;
                Width = item.Width;
            }
        };

        internal struct CObjectDetectionInfo
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public CObjectDetectionItem[] ResultList;
            public int Size;
            /// <summary>
            /// Same scheme as the oriented version: copies the first Size items into a 256-slot
            /// array and leaves the rest zeroed.
            /// </summary>
            internal CObjectDetectionInfo(ObjectDetectionInfo info)
            {
                Size = info.Size;
                ResultList = new CObjectDetectionItem[256];
                for (int i = 0; i < Size; ++i)
                {
                    ResultList[i] = new CObjectDetectionItem(info.ResultList[i]);
                }
            }
        };

        /// <summary>
        /// A single top result rather than an array, so its conversions are plain field copies.
        /// </summary>
        internal struct CClassificationInfo
        {
            public int CategoryID;
            public float Prob;
            public CColor Color; /// flake 模型暂不支持
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string Name;
            internal CClassificationInfo(ClassificationInfo info)
            {
                CategoryID = info.CategoryID;
                Prob = info.Prob;
                Color.R = info.Color.R;
                Color.G = info.Color.G;
                Color.B = info.Color.B;
                Name = info.Name;
            }
        };

        /// <summary>
        /// Anomaly result pairing a mask image with one category, color and score.
        /// </summary>
        internal struct CAnomalyDetectionInfo
        {
            /// <summary>
            /// 类型编号
            /// </summary>
            public int CategoryID;
            /// <summary>
            /// 掩膜
            /// </summary>
            public CImage Mask;
            /// <summary>
            /// 缺陷颜色
            /// </summary>
            public CColor Color;
            /// <summary>
            /// 类型
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string Name;
            /// <summary>
            /// 概率
            /// </summary>
            public float Score;

            /// <summary>
            /// Like CSegmentationInfo, the mask copy here owns unmanaged memory that
            /// FreePredictInfo releases.
            /// </summary>
            internal CAnomalyDetectionInfo(AnomalyDetectionInfo info)
            {
                CategoryID = info.CategoryID;
                Mask = ConvertImage2CImage(info.Mask);
                Color.R = info.Color.R;
                Color.G = info.Color.G;
                Color.B = info.Color.B;
                Name = info.Name;
                Score = info.Score;
            }
        };

        /// <summary>
        /// Holds one slot per task type side by side, so its marshalled size includes three inline
        /// 256-entry arrays and two image headers; status comes first in the layout.
        /// </summary>
        internal struct CPredictInfo
        {
            /// <summary>
            /// 模型推理状态结果
            /// </summary>
            public int status;
            /// <summary>
            /// 语义分割推理结果
            /// </summary>
            public CSegmentationInfo segmentationInfo;
            /// <summary>
            /// 目标检测推理结果
            /// </summary>
            public CObjectDetectionInfo objectdetectionInfo;
            /// <summary>
            /// 图像分类门结果
            /// </summary>
            public CClassificationInfo classificationInfo;

            /// <summary>
            /// 异常检测推理结果
            /// </summary>
            public CAnomalyDetectionInfo anomalydetectionInfo;

            /// <summary>
            /// 定位识别推理结果
            /// </summary>
            public COrientedObjectDetectionInfo orientedobjectdetectionInfo;


            /// <summary>
            /// Reached only through ConvertPredictInfo2CPredictInfo in VisualizeResult; the two
            /// mask copies it allocates must be released by FreePredictInfo.
            /// </summary>
            public CPredictInfo(AisvPredictInfo info)
            {
                segmentationInfo = new CSegmentationInfo(info.segmentationInfo);
                objectdetectionInfo = new CObjectDetectionInfo(info.objectdetectionInfo);
                classificationInfo = new CClassificationInfo(info.classificationInfo);
                anomalydetectionInfo = new CAnomalyDetectionInfo(info.anomalydetectionInfo);
                orientedobjectdetectionInfo = new COrientedObjectDetectionInfo(info.orientedobjectdetectionInfo);
                status = (int)info.predict_status;
            }
        };
        #endregion

        #region Public Struct
        /// <summary>
        /// Managed form of one rotated detection, with Color already expanded to
        /// System.Drawing.Color.
        /// </summary>
        public struct OrientedObjectDetectionItem
        {
            public float Prob;
            public float Width;
            public float Height;
            public float CenterX;
            public float CenterY;
            public int CategoryID;
            public string Name;
            public int Angle;
            public Color Color;

            /// <summary>
            /// Every field is copied; the native int channels go through Color.FromArgb, which
            /// throws outside 0 to 255.
            /// </summary>
            internal OrientedObjectDetectionItem(COrientedObjectDetectionItem item)
            {
                CategoryID = item.CategoryID;
                Color = Color.FromArgb(item.Color.R, item.Color.G, item.Color.B);
                Height = item.Height;
                Name = item.Name;
                Prob = item.Prob;
                CenterX = item.CenterX;
                CenterY = item.CenterY;
                Width = item.Width;
                Angle = item.Angle;
            }
        };


        public struct OrientedObjectDetectionInfo
        {
            public List<OrientedObjectDetectionItem> ResultList;
            public int Size;

            /// <summary>
            /// Copies only the first info.Size entries of the fixed native array, so Size and
            /// ResultList.Count agree; a native Size above 256 would index past the array and
            /// throw.
            /// </summary>
            internal OrientedObjectDetectionInfo(COrientedObjectDetectionInfo info)
            {
                ResultList = new List<OrientedObjectDetectionItem>();
                for (int i = 0; i < info.Size; ++i)
                {
                    COrientedObjectDetectionItem cItem = info.ResultList[i];
                    ResultList.Add(new OrientedObjectDetectionItem(cItem));
                }
                Size = info.Size;
            }
        };

        /// <summary>
        /// Managed segmentation result whose mask owns a managed byte array independent of native
        /// memory.
        /// </summary>
        public struct SegmentationInfo
        {
            /// <summary>
            /// 掩膜
            /// </summary>
            public AisvImage Mask;
            /// <summary>
            /// 检测类型描述
            /// </summary>
            public List<AisvCategoryItem> CategoryList;
            /// <summary>
            /// 检测类型数目，比如存在20种物体类型，该数设为20
            /// </summary>
            public int CategorySize;

            /// <summary>
            /// ConvertCImage2Image copies the mask pixels into a managed array, so this result
            /// stays valid after free_predictinfo has released the native buffer.
            /// </summary>
            internal SegmentationInfo(CSegmentationInfo info)
            {
                Mask = ConvertCImage2Image(info.Mask);
                CategoryList = new List<AisvCategoryItem>();
                // Bounded by the native CategorySize; with 20 categories, entries 0 to 19 become
                // list items and the rest of the 256 slots are ignored.
                for (int i = 0; i < info.CategorySize; ++i)
                {
                    CAisvCategoryItem cItem = info.CategoryList[i];
                    CategoryList.Add(new AisvCategoryItem(cItem));
                }
                CategorySize = info.CategorySize;

            }
        };

        /// <summary>
        /// Managed form of one axis-aligned detection.
        /// </summary>
        public struct ObjectDetectionItem
        {
            public float Prob;
            public float Width;
            public float Height;
            public float TopLeftX;
            public float TopLeftY;
            public int CategoryID;
            public string Name;
            public Color Color;

            internal ObjectDetectionItem(CObjectDetectionItem item)
            {
                CategoryID = item.CategoryID;
                Color = Color.FromArgb(item.Color.R, item.Color.G, item.Color.B);
                Height = item.Height;
                Name = item.Name;
                Prob = item.Prob;
                TopLeftX = item.TopLeftX;
                TopLeftY = item.TopLeftY;
                Width = item.Width;
            }
        };

        public struct ObjectDetectionInfo
        {
            public List<ObjectDetectionItem> ResultList;
            public int Size;

            /// <summary>
            /// Copies the first info.Size native entries into a list, as the oriented variant does.
            /// </summary>
            internal ObjectDetectionInfo(CObjectDetectionInfo info)
            {
                ResultList = new List<ObjectDetectionItem>();
                for (int i = 0; i < info.Size; ++i)
                {
                    CObjectDetectionItem cItem = info.ResultList[i];
                    ResultList.Add(new ObjectDetectionItem(cItem));
                }
                Size = info.Size;
            }
        };

        /// <summary>
        /// Managed single-label classification result.
        /// </summary>
        public struct ClassificationInfo
        {
            public int CategoryID;
            public float Prob;
            public Color Color; /// flake 模型暂不支持
            public string Name;
            internal ClassificationInfo(CClassificationInfo info)
            {
                CategoryID = info.CategoryID;
                Prob = info.Prob;
                Color = Color.FromArgb(info.Color.R, info.Color.G, info.Color.B);
                Name = info.Name;
            }
        };

        /// <summary>
        /// Managed anomaly result; its Mask has null Data when the native mask pointer was zero.
        /// </summary>
        public struct AnomalyDetectionInfo
        {
            /// <summary>
            /// 类型编号
            /// </summary>
            public int CategoryID;
            /// <summary>
            /// 掩膜
            /// </summary>
            public AisvImage Mask;
            /// <summary>
            /// 缺陷颜色
            /// </summary>
            public Color Color;
            /// <summary>
            /// 类型
            /// </summary>
            public string Name;
            /// <summary>
            /// 概率
            /// </summary>
            public float Score;

            /// <summary>
            /// The mask is copied before any native release, as for segmentation.
            /// </summary>
            internal AnomalyDetectionInfo(CAnomalyDetectionInfo info)
            {
                CategoryID = info.CategoryID;
                Mask = ConvertCImage2Image(info.Mask);
                Color = Color.FromArgb(info.Color.R, info.Color.G, info.Color.B);
                Name = info.Name;
                Score = info.Score;
            }
        };

        /// <summary>
        /// A default instance has null lists and status 0, which is AisvSuccess, so every failure
        /// path in Predict must overwrite predict_status explicitly.
        /// </summary>
        public struct AisvPredictInfo
        {
            /// <summary>
            /// 模型推理状态结果
            /// </summary>
            public AisvStatus predict_status;
            /// <summary>
            /// 语义分割推理结果
            /// </summary>
            public SegmentationInfo segmentationInfo;
            /// <summary>
            /// 目标检测推理结果
            /// </summary>
            public ObjectDetectionInfo objectdetectionInfo;
            /// <summary>
            /// 图像分类门结果
            /// </summary>
            public ClassificationInfo classificationInfo;

            /// <summary>
            /// 异常检测推理结果
            /// </summary>
            public AnomalyDetectionInfo anomalydetectionInfo;
            /// <summary>
            /// 定位识别推理结果
            /// </summary>
            public OrientedObjectDetectionInfo orientedobjectdetectionInfo;
            /// <summary>
            /// The int status is cast to AisvStatus without a range check; each sub-result is
            /// converted by its own constructor.
            /// </summary>
            internal AisvPredictInfo(CPredictInfo info)
            {
                predict_status = (AisvStatus)(info.status);
                segmentationInfo = new SegmentationInfo(info.segmentationInfo);
                classificationInfo = new ClassificationInfo(info.classificationInfo);
                objectdetectionInfo = new ObjectDetectionInfo(info.objectdetectionInfo);
                anomalydetectionInfo = new AnomalyDetectionInfo(info.anomalydetectionInfo);
                orientedobjectdetectionInfo = new OrientedObjectDetectionInfo(info.orientedobjectdetectionInfo);
            }
        };
        #endregion




        #region public API

        /// \enum AisvStatus
        /// \brief 状态类型
        public enum AisvStatus
        {
            /// 正常
            AisvSuccess = 0,
            /// 版本低于当前版本, 性能会有差异
            AisvLoadedSuccessfullyVersionLessThanCurVersion = 1,
            /// 未加载
            AisvNotLoaded = 2,
            /// 加密狗错误
            AisvDongleError = 1001,
            /// 路径错误，文件不存在
            AisvPathNotExist = 1002,
            /// 数据为空
            AisvEmptyData = 1003,
            /// 不支持的版本
            AisvLoadFailNotSupportedVersion = 2001,
            /// 解密失败
            AisvLoadFailDecryptError = 2002,
            /// 不支持的模型类型
            AisvLoadFailNotSupportedModelType = 2003,
            /// Gpu相关错误
            AisvLoadFailGpuError = 2004,
            /// 仅允许Gpu模式
            AisvLoadFailOnlyAllowGpu = 2005,
            /// 未知错误
            AisvLoadFailUnknown = 9000
        }

        /// \enum ModelType
        /// \brief 模型类型
        public enum ModelType
        {
            /// 未知
            None = 0, 
            /// 语义分割
            Segmentation = 1,  
            /// 目标检测
            ObjectDetection = 2,    
            /// 图像分类
            Classification = 3,      
            /// 异常检测
            AnomalyDetection = 4,
            /// 旋转目标检测
            OrientedObjectDetection = 5,  
        }
        /// \enum ModeType
        /// \brief 模式类型
        public enum ModeType
        {
            Normal = 0,
            Fast = 1,
            Enhanced = 2
        };

        /// \enum ImageDepth
        /// \brief 图像深度
        public enum ImageDepth
        {
            /// Uint8
            ImageDepthUint8 = 0,
            /// Uint16
            ImageDepthUint16 = 1,
            /// 数量
            NumImageDepth = 2,
        };

        /// \brief 构造函数
        public Predictor()
        {
            // No check follows; if the native call returns null, later methods fall back to their
            // default results rather than throwing.
            m_PredictWrapper = create_instance();
            m_bCheckSession = false;
        }

        /// \brief 构造函数
        /// \param [in] strLogFolder 日志保存目录
        public Predictor(string strLogFolder)
        {
            // The folder path is marshalled as an ANSI string like every string parameter in this
            // class.
            m_PredictWrapper = create_instance_with_log_folder(strLogFolder);
            m_bCheckSession = false;
        }

        /// \brief 析构函数
        ~Predictor()
        {
            // Runs on the finalizer thread when Dispose was never called; Dispose(false) still
            // destroys the native handle, because that is unmanaged state.
            this.Dispose(false);
        }

        public void Dispose()
        {
            // GC.SuppressFinalize is not called, so the finalizer still runs later; it then finds
            // the handle already zero and does nothing.
            this.Dispose(true);
        }


        /// \brief 获取加载模型状态
        /// \details 实例加载模型后可以调用这个函数检查是否成功 
        /// \return true / false
        public bool CheckSession()
        {
            // Reports the cached result of the most recent LoadModel, not a fresh native query,
            // and false after Dispose.
            return m_bCheckSession;
        }

        /// \brief 检查加密狗
        /// \details 实例的加密相关可以通过这个函数检查
        /// \return true / false
        public bool CheckDongle()
        {
            // A zero handle also yields false, so the caller cannot tell a disposed instance from
            // a failed check.
            if (m_PredictWrapper != IntPtr.Zero)
                return check_dongle(m_PredictWrapper);
            else
                return false;
        }
        /// \brief 加载模型
        /// \param [in] strModelPath 模型路径 
        /// \param [in] bUseGpu 是否使用Gpu
        /// \param [in] nGpuIndex Gpu编号
        public void LoadModel(string strModelPath, bool bUseGpu, int nGpuIndex)
        {
            if (m_PredictWrapper != IntPtr.Zero)
            {
                // The flag is overwritten on every call, so a failed load clears an earlier
                // success; with a zero handle the flag is left as it was.
                var bRet = load_model(m_PredictWrapper, strModelPath, bUseGpu, nGpuIndex);
                m_bCheckSession = bRet;
            }
        }

        /// \brief 设置cudart文件路径
        /// \param [in] strCudartFilePath 加速库路径
        public void SetConfigFile(string strCudartFilePath)
        {
            if (m_PredictWrapper != IntPtr.Zero)
            {
                // The native boolean result is not passed on to the caller.
                set_config_file(m_PredictWrapper, strCudartFilePath);
            }
        }

        /// \brief 推理
        /// \details 模型加载后调用，输入图像，返回推理结果
        /// \param [in] image 输入图像
        /// \return AisvPredictInfo 预测信息
        public AisvPredictInfo Predict(AisvImage image)
        {
            // Starts with status AisvSuccess (0), which is why each early exit below sets
            // predict_status.
            AisvPredictInfo predictInfo = new AisvPredictInfo();

            if (m_PredictWrapper != IntPtr.Zero)
            {
                try
                {
                    // Rejected before any unmanaged memory is allocated, so this exit needs no
                    // cleanup.
                    if (image.Data == null)
                    {
                        Console.WriteLine("Data is NULL, Please Check Your Input.");
                        predictInfo.predict_status = AisvStatus.AisvEmptyData;
                        return predictInfo;
                    }

                    // Copies the pixels into an AllocHGlobal buffer; FreeImage releases it further
                    // down.
                    CImage c_image = ConvertImage2CImage(image);

                    // A default result block is marshalled in so the library writes into memory
                    // sized by this struct's declared layout.
                    CPredictInfo c_predictInfo = new CPredictInfo();

                    IntPtr c_predictInfo_ptr_init = Marshal.AllocHGlobal(Marshal.SizeOf(c_predictInfo));

                    Marshal.StructureToPtr(c_predictInfo, c_predictInfo_ptr_init, false);

                    // The library receives a pointer to this header, which in turn points at the
                    // pixel buffer from ConvertImage2CImage.
                    IntPtr c_image_ptr_init = Marshal.AllocHGlobal(Marshal.SizeOf(c_image));
                    Marshal.StructureToPtr(c_image, c_image_ptr_init, false);

                    if (predict(m_PredictWrapper, c_image_ptr_init, c_predictInfo_ptr_init))
                    {
                        // PtrToStructure copies the inline strings and arrays into managed
                        // objects, and the conversion on the next line copies the mask pixels, so
                        // nothing refers to native memory once free_predictinfo runs.
                        c_predictInfo = (CPredictInfo)Marshal.PtrToStructure(c_predictInfo_ptr_init, typeof(CPredictInfo));
                        predictInfo = ConvertCPredictInfo2PredictInfo(c_predictInfo);

                        // The masks were allocated by the native library, which releases them.
                        free_predictinfo(c_predictInfo_ptr_init);
                    }
                    else
                    {
                        // A failed native predict is reported as such, not as an empty success.
                        predictInfo.predict_status = AisvStatus.AisvNotLoaded;
                    }

                    // Release order: first the pixel buffer, then the two temporary blocks; the
                    // result block is freed with FreeHGlobal only after free_predictinfo has
                    // released what it points to.
                    this.FreeImage(c_image);

                    Marshal.FreeHGlobal(c_image_ptr_init);
                    Marshal.FreeHGlobal(c_predictInfo_ptr_init);
                    return predictInfo;
                }
                catch (Exception e)
                {
                    // Exceptions are printed and swallowed, and execution falls through to the
                    // AisvNotLoaded result below, so callers receive a status rather than an
                    // exception.
                    Console.WriteLine(e.StackTrace);
                }
            }
            // Reached when the handle is zero or an exception was caught.
            predictInfo.predict_status = AisvStatus.AisvNotLoaded;
            return predictInfo;
        }

        /// \brief 可视化推理结果
        /// \details 将模型推理的结果叠加到图像上，得到预测图像或视频可视化结果
        /// \param [in] image 输入图像
        /// \param [in] predictInfo Predict接口预测得到的结果
        /// \param [in] show_text 是否绘制类别与概率信息
        /// \return AisvImage 可视化图像
        public AisvImage VisualizeResult(AisvImage image, AisvPredictInfo predictInfo, bool show_text = false)
        {
            // A zero handle or null Data both yield a default image whose Data is null.
            if (m_PredictWrapper != IntPtr.Zero)
            {
                if (image.Data == null)
                {
                    Console.WriteLine("Data is NULL, Please Check Your Input.");
                    return new AisvImage();
                }

                // Both the input image and the two masks inside the result receive fresh unmanaged
                // copies here, and each is released below.
                CImage c_image = ConvertImage2CImage(image);
                CPredictInfo c_predictInfo = ConvertPredictInfo2CPredictInfo(predictInfo);

                IntPtr c_predictInfo_ptr_init = Marshal.AllocHGlobal(Marshal.SizeOf(c_predictInfo));
                Marshal.StructureToPtr(c_predictInfo, c_predictInfo_ptr_init, false);

                IntPtr c_image_ptr_init = Marshal.AllocHGlobal(Marshal.SizeOf(c_image));
                Marshal.StructureToPtr(c_image, c_image_ptr_init, false);

                // The returned header points at a library-owned buffer, so it is copied into
                // image_out before FreeNativeImage hands it back.
                CImage c_image_out = visualize_result(m_PredictWrapper, c_image_ptr_init, c_predictInfo_ptr_init, show_text);

                AisvImage image_out = ConvertCImage2Image(c_image_out);

                // Three kinds of release: FreeImage for the buffer this class allocated,
                // FreeNativeImage for the library's output and FreePredictInfo for the mask copies
                // made by the CPredictInfo constructor.
                this.FreeImage(c_image);
                this.FreeNativeImage(c_image_out);
                this.FreePredictInfo(c_predictInfo);

                Marshal.FreeHGlobal(c_image_ptr_init);
                Marshal.FreeHGlobal(c_predictInfo_ptr_init);

                return image_out;

            }
            return new AisvImage();
        }
        /// \brief 获取模型信息
        /// \param [out] modelInfo 模型信息
        /// \return  true / false
        public bool GetModelInfo(out AisvModelInfo modelInfo)
        {
            // Assigned before the handle check so the out parameter is defined on the false path
            // too.
            modelInfo = new AisvModelInfo();
            if (m_PredictWrapper != IntPtr.Zero)
            {
                CModelInfo model_info = new CModelInfo();
                IntPtr c_model_ptr_init = Marshal.AllocHGlobal(Marshal.SizeOf(model_info));
                Marshal.StructureToPtr(model_info, c_model_ptr_init, false);
                // The block is read back even when bRet is false, so on failure the fields carry
                // whatever the library left in it.
                bool bRet = get_model_info(m_PredictWrapper, c_model_ptr_init);

                // Each ByValTStr field becomes a managed string read up to its first null
                // character.
                model_info = (CModelInfo)Marshal.PtrToStructure(c_model_ptr_init, typeof(CModelInfo));

                // Each int code is cast straight to its enum, so a value outside the enum passes
                // through unchanged.
                modelInfo.ModelType = (ModelType)(model_info.ModelType);
                modelInfo.ModelStatus = (AisvStatus)(model_info.ModelStatus);
                modelInfo.ProjectName = model_info.ProjectName;
                modelInfo.TaskName = model_info.TaskName;
                modelInfo.ProjectVersion = model_info.ProjectVersion;
                modelInfo.ModeType = (ModeType)(model_info.ModeType);

                Marshal.FreeHGlobal(c_model_ptr_init);

                return bRet;
            }
            else
            {
                return false;
            }
        }
        /// \brief 获取标签信息
        /// \param [out] categoryInfo 标签信息
        /// \return  true / false
        public bool GetCategoryInfo(out AisvCategoryInfo categoryInfo)
        {
            // Assigned first so the out parameter is defined when the handle is zero.
            categoryInfo = new AisvCategoryInfo();
            if (m_PredictWrapper != IntPtr.Zero)
            {
                CAisvCategoryInfo category_info = new CAisvCategoryInfo();
                IntPtr category_ptr_init = Marshal.AllocHGlobal(Marshal.SizeOf(category_info));
                Marshal.StructureToPtr(category_info, category_ptr_init, false);
                bool bRet = get_category_info(m_PredictWrapper, category_ptr_init);
                category_info = (CAisvCategoryInfo)Marshal.PtrToStructure(category_ptr_init, typeof(CAisvCategoryInfo));

                // categoryInfo was just default-constructed, so this always creates an empty list;
                // CategoryList is non-null on every path past the handle check.
                if (categoryInfo.CategoryList == null)
                {
                    categoryInfo.CategoryList = new List<AisvCategoryItem>();
                }
                // Only the first Size entries are converted, field by field as the
                // AisvCategoryItem constructor does; with Size 5, five items are added and the
                // other 251 slots are skipped.
                for (int i = 0; i < category_info.Size; ++i)
                {
                    CAisvCategoryItem citem = category_info.CategoryList[i];
                    AisvCategoryItem item = new AisvCategoryItem();
                    item.Index = citem.Index;
                    item.Color = Color.FromArgb(citem.Color.R, citem.Color.G, citem.Color.B);
                    item.Name = citem.Name;
                    item.Threshold = citem.Threshold;
                    categoryInfo.CategoryList.Add(item);
                }
                categoryInfo.Size = category_info.Size;

                // Only the temporary block is freed here; the category entries were copied into
                // managed memory by PtrToStructure.
                Marshal.FreeHGlobal(category_ptr_init);

                return bRet;
            }
            return false;
        }
        /// \brief 读取图像
        /// \param [in] strImgPath 图像路径
        /// \return AisvImage 图像
        public AisvImage ReadImage(string strImgPath)
        {
            if (m_PredictWrapper != IntPtr.Zero)
            {
                // The library reads the file; a header with a zero data pointer converts to a
                // default AisvImage, and FreeNativeImage is still called on it.
                CImage c_image = read_image(m_PredictWrapper, strImgPath);
                AisvImage image = ConvertCImage2Image(c_image);
                this.FreeNativeImage(c_image);
                return image;
            }
            return new AisvImage();
        }
        /// \brief 将System.Drawing.Bitmap转为AisvImage
        /// \param [in] bitmap  待转换的图片
        /// \return AisvImage   已经转换过的图片
        public AisvImage ConvertBitmapToImage(Bitmap bitmap)
        {
            AisvImage image = new AisvImage();
            // A null bitmap yields a default image with null Data, which Predict and
            // VisualizeResult then reject.
            if (bitmap == null) return image;
            image = BitmapConverter.ToAisvImage(bitmap);
            return image;
        }

        /// \brief 将AisvImage转为System.Drawing.Bitmap
        /// \param [in] image  待转换的图片
        /// \return Bitmap     已经转换过的图片
        public Bitmap ConvertImageToBitmap(AisvImage image)
        {
            if (image.Data == null)
                return null;
            int channel = image.Channel;
            Bitmap map = null;
            // Only 1, 3 and 4 channels have a conversion code; any other count prints a message
            // and returns null, the same result as null Data.
            switch (channel)
            {
                case 1:
                    map = BitmapConverter.ToBitmap(image, ColorConversionCodes.NONE);
                    break;
                case 3:
                    map = BitmapConverter.ToBitmap(image, ColorConversionCodes.RGB2BGR);
                    break;
                case 4:
                    map = BitmapConverter.ToBitmap(image, ColorConversionCodes.RGBA2BGRA);
                    break;
                default:
                    Console.WriteLine("[Image] Not support channel: " + channel);
                    break;
            }

            return map;
        }

        /// \brief 设置是否保存日志
        /// \param [in] bSaveLog   是否保存打印信息
        public void SaveLog(bool bSaveLog)
        {
            if (m_PredictWrapper != IntPtr.Zero)
            {
                save_log(m_PredictWrapper, bSaveLog);
            }
        }

        /// \brief 设置分类阈值
        /// \param [in] nIndex  类型编号
        /// \param [in] fThrehold    阈值
        public bool SetCategoryThreshold(int nIndex, float fThrehold)
        {
            // nIndex and the threshold are passed as given, with no range check on this side.
            if (m_PredictWrapper != IntPtr.Zero)
                return set_category_threshold(m_PredictWrapper, nIndex, fThrehold);
            else
                return false;
        }

        /// \brief 使用快速模式进行异常检测任务的推理
        /// \param [in] bAnoFastMode  true使用快速模式, false不使用快速模式
        public void EnableAnoFastMode(bool bAnoFastMode)
        {
            // Only the flag is forwarded; this side keeps no copy of the mode.
            if (m_PredictWrapper != IntPtr.Zero)
                enable_ano_fast_mode(m_PredictWrapper, bAnoFastMode);
        }


        #endregion

        #region Private Funcs

        

        /// <summary>
        /// Does not clear m_PredictWrapper or m_bCheckSession, so Dispose still destroys the
        /// instance afterwards.
        /// </summary>
        internal void ReleaseCudaResource()
        {
            if (m_PredictWrapper != IntPtr.Zero)
            {
                Console.WriteLine("start release!");
                release_cuda_resource(m_PredictWrapper);
                Console.WriteLine("finish release!");
            }
        }

        /// \brief 创建空图像
        /// \param [in] width 宽
        /// \param [in] height 高
        /// \param [in] channel 图像通道
        /// \param [in] depth 图像深度
        /// \return AisvImage
        public AisvImage CreateEmptyImage(int width, int height, int channel, ImageDepth depth)
        {
            if (m_PredictWrapper != IntPtr.Zero)
            {
                // The buffer is created by the library and copied out; for ImageDepthUint16 the
                // copy is twice width*height*channel bytes, for example 100*100*1*2 = 20,000.
                var cimage = create_empty_image(width, height, channel, (int)depth);
                AisvImage image = ConvertCImage2Image(cimage);
                this.FreeNativeImage(cimage);
                return image;
            }
            return new AisvImage();
        }

        /// <summary>
        /// Static so the CSegmentationInfo and CAnomalyDetectionInfo constructors can call it.
        /// imageDepth is never set here, so it stays at 0, ImageDepthUint8, whatever the managed
        /// data holds.
        /// </summary>
        private static CImage ConvertImage2CImage(AisvImage image)
        {
            CImage c_image = new CImage();

            // Null Data gives a header with a zero pointer and zero sizes, which FreeImage skips.
            if (image.Data == null)
                return c_image;

            c_image.w = image.Width;
            c_image.h = image.Height;
            c_image.c = image.Channel;
            // Marshal.SizeOf of a byte is 1, so the buffer is exactly Data.Length bytes. Reading
            // Data[0] throws IndexOutOfRangeException for an empty but non-null array. Width,
            // Height and Channel are copied as given and are not checked against the length.
            // This unmanaged block belongs to the caller, who must release it once with
            // Marshal.FreeHGlobal, as FreeImage does.
            c_image.data = Marshal.AllocHGlobal(Marshal.SizeOf(image.Data[0]) * image.Data.Length);
            Marshal.Copy(image.Data, 0, c_image.data, image.Data.Length);
            return c_image;
        }

        /// <summary>
        /// Static for use by the struct constructors; it only reads the native buffer and never
        /// releases it.
        /// </summary>
        private static AisvImage ConvertCImage2Image(CImage cImage)
        {
            AisvImage image = new AisvImage();

            // A zero pointer gives a default image with null Data, so callers test Data rather
            // than the sizes.
            if (cImage.data == IntPtr.Zero)
                return image;

            image.Width = cImage.w;
            image.Height = cImage.h;
            image.Channel = cImage.c;
            // Rows are tightly packed, with two bytes per value for a Uint16 image. A 640x480
            // three-channel 8-bit image copies 640*480*3 = 921,600 bytes. The native buffer is only
            // read here, and releasing it stays with the caller.
            int nLen = image.Width * image.Height * image.Channel * (cImage.imageDepth == ImageDepth.ImageDepthUint16 ? 2 : 1);
            byte[] byteData = new byte[nLen];
            Marshal.Copy(cImage.data, byteData, 0, nLen);
            image.Data = byteData;
            return image;
        }

        /// <summary>
        /// bDisposing is not consulted, so the same native release runs from Dispose and from the
        /// finalizer; zeroing the handle makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            m_bCheckSession = false;
            if (m_PredictWrapper != IntPtr.Zero)
            {
                destroy_instance(m_PredictWrapper);
                m_PredictWrapper = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Thin wrapper over the AisvPredictInfo constructor, which copies every native sub-result
        /// into managed memory.
        /// </summary>
        private AisvPredictInfo ConvertCPredictInfo2PredictInfo(CPredictInfo cPredictInfo)
        {
            return new AisvPredictInfo(cPredictInfo);
        }

        /// <summary>
        /// Thin wrapper over the CPredictInfo constructor, whose mask copies must be released with
        /// FreePredictInfo.
        /// </summary>
        private CPredictInfo ConvertPredictInfo2CPredictInfo(AisvPredictInfo predictInfo)
        {
            return new CPredictInfo(predictInfo);
        }

        /// <summary>
        /// Only for buffers from ConvertImage2CImage. cImage arrives by value, so zeroing data
        /// affects only this local copy; the caller's header still holds the old pointer and must
        /// not be passed here again.
        /// </summary>
        private void FreeImage(CImage cImage)
        {
            if (cImage.data != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(cImage.data);
                cImage.data = IntPtr.Zero;
            }
        }

        private void FreeNativeImage(CImage cImage)
        {
            // An image that the native library allocated goes back to its own FreeImage.
            IntPtr c_image_ptr = Marshal.AllocHGlobal(Marshal.SizeOf(cImage));
            // free_image receives a pointer to this header copy, and the temporary block itself is
            // released here afterwards.
            Marshal.StructureToPtr(cImage, c_image_ptr, false);
            free_image(c_image_ptr);
            Marshal.FreeHGlobal(c_image_ptr);
        }

        /// <summary>
        /// Only for structs built by the CPredictInfo constructor, whose two masks were copied with
        /// ConvertImage2CImage; a result filled by the library goes to free_predictinfo instead, as
        /// in Predict.
        /// </summary>
        private void FreePredictInfo(CPredictInfo cPredictInfo)
        {
            FreeImage(cPredictInfo.segmentationInfo.Mask);
            FreeImage(cPredictInfo.anomalydetectionInfo.Mask);
        }
        #endregion
    }
}
