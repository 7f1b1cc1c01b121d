/*
 * Wraps a native inference library for segmentation, object detection, classification, anomaly
 * detection and oriented detection models in one managed class. Public methods take managed
 * structs such as AisvImage and AisvPredictInfo and convert them to Pack = 1 C-layout mirrors.
 * They copy those into unmanaged blocks and call a native entry point on the handle in
 * m_PredictWrapper, then copy the results back into managed lists and byte arrays before anything
 * is freed. Memory has two owners: blocks allocated here with AllocHGlobal are released with
 * FreeHGlobal, while images and predict results the native side produced go back through
 * free_image or free_predictinfo. A typical sequence is construct, LoadModel, then Predict or
 * VisualizeResult, and Dispose last. Each method that reaches the native library checks the handle
 * first and returns an empty or false result when it is zero.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace Dravator
{
    public class AisvinoPredictor : IDisposable
    {
        
        /// <summary>
        /// Every DllImport below names this constant, so the native library is found through this
        /// one relative path, and moving or renaming the file means changing only this value.
        /// </summary>
        const string m_strLibraryName = "./libxditk_aisvino_predictor.dll";
        /// <summary>
        /// Holds the result of the last LoadModel call. It is false after construction and after
        /// Dispose, and CheckSession returns it without asking the native side.
        /// </summary>
        private bool m_bCheckSession = false;
        /// <summary>
        /// Opaque native predictor handle from the create functions, passed as the first argument
        /// to most native calls. IntPtr.Zero means there is none, either because creation returned
        /// zero or because Dispose destroyed it; handle-checked methods then return empty or false
        /// results.
        /// </summary>
        private IntPtr m_PredictWrapper;
		
        /// <summary>
        /// CPredictInfo.status and CModelInfo.ModelStatus arrive as plain ints and are cast here
        /// without range checks, so an unlisted code shows up as its bare number. Implicit members
        /// continue from the previous value: AisvLoadedSuccessfullyVersionLessThanCurVersion is 1,
        /// AisvNotLoaded 2, AisvPathNotExist 1002, AisvEmptyData 1003, the load failures 2002 to
        /// 2004, and AisvLoadFailIgpuNotFound 5002. Predict also sets AisvNotLoaded and
        /// AisvEmptyData itself for failures found on the managed side.
        /// </summary>
        public enum AisvStatus : int
        {
            /// <summary> Success </summary>
            AisvSuccess = 0,

            /// <summary>  Loaded successfully,but current version is newer than your SDK, your SDK may not be supported </summary>
            AisvLoadedSuccessfullyVersionLessThanCurVersion,

            /// <summary>  Not loaded </summary>
            AisvNotLoaded,

            /// <summary>  Lack of plug-in or plug-in error </summary>
            AisvDongleError = 1001,

            /// <summary>  Path not exist </summary>
            AisvPathNotExist,

            /// <summary>  Input Image or Tensor is empty, please check </summary>
            AisvEmptyData,

            /// <summary>  This SDK version are not supported, please update to the latest SDK  </summary>
            AisvLoadFailNotSupportedVersion = 2001,

            /// <summary> Fail to load encrypted model due to key error, please re-download model file  </summary>
            AisvLoadFailDecryptError,

            /// <summary>  Model type is not supported  </summary>
            AisvLoadFailNotSupportedModelType,

            /// <summary>  Incompatible GPU device </summary>
            AisvLoadFailGpuError,

            /// <summary>  XML initialization error, please check whether the file in model folder is complete </summary>
            AisvLoadFailXmlInitError = 5001,

            /// <summary>  Fail to find GPU </summary>
            AisvLoadFailIgpuNotFound,

            /// <summary>  Failed to load for other reasons, please contact with Engineers  </summary>
            AisvLoadFailUnknown = 9000,    
        }

        /// <summary>
        /// Cast from the int in CModelInfo.ModelType. The values run in declaration order from None
        /// = 0 to OrientedObjectDetection = 5.
        /// </summary>
        public enum ModelType : int
        {
            None = 0,                     
            Segmentation,                 /* Image Segmentation */
            ObjectDetection,              /* Object Detection */
            Classification,               /* Classification */
            AnomalyDetection,             /* Anomaly Detection */
            OrientedObjectDetection,      /* Oriented Object Detection  */
        }

        /// <summary>
        /// Cast from the int in CModelInfo.ModeType with no check, so the explicit values here must
        /// match the native numbering.
        /// </summary>
        public enum ModeType : int
        {
            NORMAL = 0,                    /* Normal Mode, no optimization superiority */
            FAST = 1,                      /* Fast Mode, inference more fast for Screening tasks */
            ENHANCED = 2                   /* Enhanced Mode, Increase the ability to find small flaws */
        }

        /// <summary>
        /// Passed to create_empty_image as an int and carried in CImage.imageDepth, where
        /// ConvertCImage2Image reads it to pick one or two bytes per sample. NumImageDepth takes
        /// the value 2.
        /// </summary>
        public enum ImageDepth : int
        {
            ImageDepthUint8 = 0,  /*!< Image的深度是 8-bit unsigned */
            ImageDepthUint16,  /*!< Image的深度是 16-bit unsigned*/
            NumImageDepth
        }

        /// <summary>
        /// Managed image with Data holding Width*Height*Channel samples, tightly packed, a byte each
        /// (two for a 16-bit image). Format is never set by the conversions in this class.
        /// </summary>
        public struct AisvImage
        {
            public int Width;        /**< width */
            public int Height;       /**< height */
            public int Channel;      /**< channel, only support 1,3,4*/
            public PixelFormat Format;
            public Byte[] Data;  /**< data*/
        }

        /// <summary>
        /// Filled by GetModelInfo from CModelInfo. Extra is never assigned there, so it stays null.
        /// </summary>
        public struct AisvModelInfo
        {
            public ModelType ModelType;    /**< model type */
            public AisvStatus ModelStatus;     /**< model load status */
            public String ProjectName;   /**< [32] 模型工程名 */
            public String TaskName;      /**< [32] 任务名 */
            public String ProjectVersion;/**< [32] 算法版本号 */
            public ModeType ModeType;     /**< NORMAL/FAST/ENHANCED */
            public Byte[] Extra;         /**< u8[32] 保留 */
        }

        /// <summary>
        /// Built from one CObjectDetectionItem. The box is its top-left corner plus Width and
        /// Height, and Color is made from the native RGB ints.
        /// </summary>
        public struct ObjectDetectionItem
        {
            public float Prob;     /**< confidence of the detected object */
            public float Width;    /**< width of the detected bounding box */
            public float Height;   /**< height of the detected bounding box */
            public float TopLeftX; /**< top left x of the detected bounding box */
            public float TopLeftY; /**< top left y of the detected bounding box */
            public int CategoryID;           /**< category_id (0-based) of the detected object */
            public String Name;    /**< name of the detected category */
            public Color Color;    /**< color of the detected category */
        }

        /// <summary>
        /// The box here is anchored at its center and carries an integer Angle. Fields are copied
        /// by name in both conversions, so their order here does not have to follow
        /// COrientedObjectDetectionItem.
        /// </summary>
        public struct OrientedObjectDetectionItem
        {
            public float Prob;       /**<TASK_OORIENTEDBJECTDETECTION Confidence of the detected object_ */
            public float Width;      /**<TASK_OORIENTEDBJECTDETECTION width of the detected bounding box_ */
            public float Height;     /**<TASK_OORIENTEDBJECTDETECTION height of the detected bounding box_ */
            public float CenterX;    /**<TASK_OORIENTEDBJECTDETECTION centerx of the detected bounding box_ */
            public float CenterY;    /**<TASK_OORIENTEDBJECTDETECTION centery of the detected bounding box_ */  
            public int CategoryID;           /**<TASK_orientedOBJECTDETECTION category_id (0-based) of the detected object. */
            public String Name;      /**<TASK_OORIENTEDBJECTDETECTION name of the detected Category */
            public int Angle;        /**<TASK_OORIENTEDBJECTDETECTION Angle of the detected object_ */
            public Color Color;      /**<TASK_OORIENTEDBJECTDETECTION color of the detected Category */
        }

        /// <summary>
        /// Mask is a managed copy made by ConvertCImage2Image. Its Data is null when the native
        /// result carried a zero mask pointer.
        /// </summary>
        public struct AnomalyDetectionInfo
        {
            public int CategoryID;               /**< anomaly detection result, 0: good; 1: flawed */
            public AisvImage Mask;               /**< Mask of flawed */
            public Color Color;                  /**< color of flawed*/
            public String Name;                  /**< name of flawed*/
            public float Score;                  /**< Confidence of flaw detection*/
        }

        /// <summary>
        /// After ConvertCPredictInfo2PredictInfo, CategorySize equals CategoryList.Count, because
        /// the list is built from the first CategorySize entries of the fixed native array.
        /// </summary>
        public struct SegmentationInfo
        {
            public AisvImage Mask;                               /**< 单通道 Mask */
            public List<AisvCategoryItem> CategoryList;          /**< category list */
            public int CategorySize;                             /**< number of categories */
        }

        /// <summary>
        /// ConvertCPredictInfo2PredictInfo keeps Size equal to ResultList.Count. When converting
        /// back, Size rather than the list length decides how many items are read.
        /// </summary>
        public struct ObjectDetectionInfo
        {
            public List<ObjectDetectionItem> ResultList;  /**<Array of result with a length of <size>*/
            public int Size;                              /**<Number of detected objects_ */
        }

        /// <summary>
        /// Uses the same pairing of Size and ResultList as ObjectDetectionInfo, in both conversion
        /// directions.
        /// </summary>
        public struct OrientedObjectDetectionInfo
        {
            public List<OrientedObjectDetectionItem> ResultList; /**<Array of result with a length of <size>*/
            public int Size;                                     /**<Number of detected objects_ */
        }

        public struct ClassificationInfo
        {
            public int CategoryID;                         /**<Category_id (0-based) of the detected category. */
            public float Prob;                             /**<Confidence of the detected category. */
            public Color Color;                            /**<Color of the detected category. */
            public String Name;                            /**< Name of the detected category. */
        }


        public struct AisvCategoryItem
        {
            public int Index;                            /**< category_id (0-based) */
            public String Name;                          /**< category name displayed on UI */
            public Color Color;                          /**< color of the category */
            public float Threshold;                      /**< threshold of the category */
        }
        
        /// <summary>
        /// A successful Predict fills all five sections, whatever the model type. Sections the
        /// native side did not set come back with zero values, empty lists and masks with null
        /// Data. VisualizeResult sends the whole struct back to the native side.
        /// </summary>
        public struct AisvPredictInfo
        {
            public AisvStatus predict_status;                /**< status of inference result */
            public SegmentationInfo segmentationInfo;         /**< result of segmentation */
            public ObjectDetectionInfo objectdetectionInfo;   /**< result of object detection */
            public ClassificationInfo classificationInfo;     /**< result of classification */
            public AnomalyDetectionInfo anomalydetectionInfo; /**< result of anomaly detection */
            public OrientedObjectDetectionInfo orientedobjectdetectionInfo;   /**< result of oriented object detection */
        }
        
        /// <summary>
        /// Returned by GetCategoryInfo. Size equals CategoryList.Count when the handle is valid.
        /// </summary>
        public struct AisvCategoryInfo
        {
            public List<AisvCategoryItem> CategoryList; /**< category list */
            public int Size;                      /**< number of categories */
        }

        /// <summary>
        /// Returned by GetDevices. Size equals DeviceList.Count; both keep their defaults, a null
        /// list and zero, when the handle is zero.
        /// </summary>
        public struct DeviceInfo
        {
            public List<DeviceItem> DeviceList;  
            public int Size;                          
        }

        public struct DeviceItem
        {
            public int Id;
            public String Name;
            public bool Supported;
        }
        
        /// <summary>
        /// The C-prefixed structs are byte-for-byte mirrors of native structures. Sequential layout
        /// with Pack = 1 puts no padding between fields, so adding, removing or reordering a field
        /// shifts every later offset. ByValTStr fields are inline 32-byte ANSI buffers, and a
        /// longer managed string is truncated when written. extra is pointer-sized and is never
        /// read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        internal struct CModelInfo
        {
            public int ModelType;    
            public int ModelStatus;   
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String ProjectName; 
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String TaskName;    
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String ProjectVersion;
            public int ModeType;  
            public IntPtr extra;       
        }
        /// <summary>
        /// CColor is three 4-byte ints, so with Pack = 1 each item takes 4 + 32 + 12 + 4 = 52
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        internal struct CAisvCategoryItem
        {
            public int Index;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String Name;
            public CColor Color; 
            public float Threshold; 
        }
        /// <summary>
        /// Five floats (20 bytes), an int (4), a 32-byte name and a 12-byte color give 68 bytes per
        /// item.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        internal struct CObjectDetectionItem
        {
            public float Prob;     
            public float Width;      
            public float Height;    
            public float TopLeftX; 
            public float TopLeftY;
            public int CategoryID;     
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String Name;
            public CColor Color;   
        }
        /// <summary>
        /// Angle sits between CategoryID and Name here, and the marshaled order follows this
        /// declaration. The item size is 20 + 4 + 4 + 32 + 12 = 72 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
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
            public String Name;   
            public CColor Color;   
        }
        /// <summary>
        /// CategoryID (4), Prob (4), Color (12) and the 32-byte Name give 52 bytes, laid out inline
        /// within CPredictInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        internal struct CClassificationInfo
        {
            public int CategoryID;   
            public float Prob;     
            public CColor Color; 
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String Name;    
        }
        /// <summary>
        /// The CImage is embedded by value, so its data pointer travels inside this struct. That
        /// pointer is released by whoever allocated it: free_predictinfo for Predict results,
        /// FreeImage for masks made in ConvertPredictInfo2CPredictInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        internal struct CAnomalyDetectionInfo
        {
            public int CategoryID;
            public CImage Mask;
            public CColor Color;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String Name;
            public float Score;
        }
        /// <summary>
        /// CategoryList is an inline block of exactly 256 items after the count. The managed array
        /// is expected to hold 256 elements when written, which is why
        /// ConvertPredictInfo2CPredictInfo allocates that many, and counts above 256 cannot be
        /// represented.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        internal struct CSegmentationInfo
        {
            public CImage Mask;
            public int CategorySize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public CAisvCategoryItem[] CategoryList;
        }
        /// <summary>
        /// The list comes before Size here, the reverse of CSegmentationInfo. At most 256
        /// detections fit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        internal struct CObjectDetectionInfo
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public CObjectDetectionItem[] ResultList;
            public int Size;    
        }
        /// <summary>
        /// Same layout as CObjectDetectionInfo, with 256 inline oriented items followed by the
        /// count.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        internal struct COrientedObjectDetectionInfo
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public COrientedObjectDetectionItem[] ResultList;
            public int Size;                 
        }
		
        /// <summary>
        /// Top-level block that native predict writes into, inside a buffer Predict allocates. The
        /// five sections lie back to back with every fixed array inline, so Marshal.SizeOf gives
        /// the byte count that Predict and VisualizeResult allocate. status is read back as
        /// AisvStatus.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        internal struct CPredictInfo
        {
            public int status; //enum aisv_status
            public CSegmentationInfo segmentationInfo;
            public CObjectDetectionInfo objectdetectionInfo;
            public CClassificationInfo classificationInfo;
            public CAnomalyDetectionInfo anomalydetectionInfo;
            public COrientedObjectDetectionInfo orientedobjectdetectionInfo;
        }
		
        /// <summary>
        /// Holds 256 inline items and then Size, so GetCategoryInfo can report at most 256
        /// categories.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        internal struct CAisvCategoryInfo
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public CAisvCategoryItem[] CategoryList;
            public int Size;                  
        }
                
        /// <summary>
        /// Holds only 16 inline slots, so GetDevices can return at most 16 devices.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        internal struct CDeviceInfo
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public CDeviceItem[] DeviceList;
            public int Size;
        }
        
        /// <summary>
        /// Name is a 128-character inline buffer. Supported is a bool inside a struct and is
        /// marshaled as a 4-byte value by default, not as one byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        internal struct CDeviceItem
        {
            public int Index;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public String Name;
            public bool Supported;
        }

        /// <summary>
        /// Each channel is a full int. Color.FromArgb(r, g, b), used on the way back, throws
        /// ArgumentException for any channel outside 0 to 255.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        internal struct CColor
        {
            public int R; 
            public int G;     
            public int B;   
        }

        /// <summary>
        /// data points to w*h*c samples. Ownership of that block decides how it is freed: images
        /// from read_image, create_empty_image or visualize_result go to FreeNativeImage, those
        /// from ConvertImage2CImage go to FreeImage.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        internal struct CImage
        {
            public int w;                /**< image width */
            public int h;                /**< image height */
            public int c;                /**< channel, must be 1,3 or 4  */
            public ImageDepth imageDepth;
            public IntPtr data;          /**< data pointer */
        }
        
        /// <summary>
        /// All imports use Cdecl. String arguments marshal as ANSI, the DllImport default, and bool
        /// values cross as 4-byte integers. The returned handle is stored in m_PredictWrapper.
        /// </summary>
        [DllImport(m_strLibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AisvinoPredictorCreate")]
        private static extern IntPtr create_instance();

        [DllImport(m_strLibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AisvinoPredictorCreateWithLogFolder")]
        private static extern IntPtr create_instance_with_folder(string log_folder);
        
        /// <summary>
        /// Called only from Dispose(bool), which clears the handle afterwards so it is never
        /// destroyed twice.
        /// </summary>
        [DllImport(m_strLibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AisvinoPredictorDestroy")]
        private static extern bool destroy_instance(IntPtr predict_instance);

        /// <summary>
        /// Takes the device ids as a raw int array plus its count. LoadModel builds that array and
        /// frees it right after this call returns.
        /// </summary>
        [DllImport(m_strLibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AisvinoPredictorLoadModel")]
        private static extern bool load_model(IntPtr predict_instance, string model_path, IntPtr p_device, int device_count);

        /// <summary>
        /// Both pointer arguments are unmanaged copies of a CImage and a CPredictInfo made by the
        /// caller. The result is written into the second one, and the bool reports success.
        /// </summary>
        [DllImport(m_strLibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AisvinoPredictorPredict")]
        private static extern bool predict(IntPtr predict_instance, IntPtr image, IntPtr predictInfo);

        /// <summary>
        /// Returns a CImage by value whose pixel buffer the native side owns, so VisualizeResult
        /// copies it and releases it through free_image.
        /// </summary>
        [DllImport(m_strLibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AisvinoPredictorVisualizeResult")]
        private static extern CImage visualize_result(IntPtr predict_instance, IntPtr image, IntPtr predictInfo, bool show_text);
        
        [DllImport(m_strLibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AisvinoPredictorGetModelInfo")]
        private static extern bool get_model_info(IntPtr predict_instance, IntPtr model_info);

        [DllImport(m_strLibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AisvinoPredictorGetCategoryInfo")]
        private static extern bool get_category_info(IntPtr predict_instance, IntPtr category_info);

        [DllImport(m_strLibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AisvinoPredictorCheckSession")]
        private static extern bool check_session(IntPtr predict_instance);

        /// <summary>
        /// The returned image has the same ownership as visualize_result's: copy it, then hand it
        /// to FreeNativeImage.
        /// </summary>
        [DllImport(m_strLibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AisvinoPredictorReadImage")]
        private static extern CImage read_image(IntPtr predict_instance, string img_path);

        /// <summary>
        /// Takes a pointer to a CImage struct, not to the pixel buffer, so FreeNativeImage marshals
        /// the struct into a temporary block first.
        /// </summary>
        [DllImport(m_strLibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FreeImage")]
        private static extern bool free_image(IntPtr ptr_Image);

        /// <summary>
        /// Receives the same block predict filled and releases the buffers the native side
        /// allocated in it. The block itself is freed afterwards with FreeHGlobal.
        /// </summary>
        [DllImport(m_strLibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FreePredictInfo")]
        private static extern bool free_predictinfo(IntPtr ptr_c_PredictInfo);

        [DllImport(m_strLibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AisvinoPredictorSaveLog")]
        private static extern void save_log(IntPtr predict_instance, bool bSaveLog);

        [DllImport(m_strLibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CreateEmptyImage")]
        private static extern CImage create_empty_image(int w, int h,int c, int depth);

        [DllImport(m_strLibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AisvinoPredictorSetCategoryThreshold")]
        private static extern bool set_category_threshold(IntPtr predict_instance, int index, float threshold);

        [DllImport(m_strLibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AisvinoPredictorEnableAnoFastMode")]
        private static extern bool enable_ano_fast_mode(IntPtr predict_instance, bool is_fast_mode);

        [DllImport(m_strLibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AisvinoPredictorGetDevices")]
        private static extern bool get_device(IntPtr predict_instance, IntPtr device_info);

        /// <summary>
        /// Takes no handle, although CheckDongle still requires one before calling it.
        /// </summary>
        [DllImport(m_strLibraryName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "AisvinoPredictorCheckDongle")]
        private static extern bool check_dongle();

        /// <summary>
        /// Nothing checks the returned handle. If create_instance gives zero, construction still
        /// completes and every handle-checked method returns empty or false.
        /// </summary>
        public AisvinoPredictor()
        {
            m_PredictWrapper = create_instance();
            m_bCheckSession = false;
        }

        /// <summary>
        /// The log folder string is passed as ANSI. A zero handle is handled the same way as in the
        /// parameterless constructor.
        /// </summary>
        public AisvinoPredictor(string log_folder)
        {
            m_PredictWrapper = create_instance_with_folder(log_folder);
            m_bCheckSession = false;
        }

        /// <summary>
        /// Both the finalizer and Dispose() go through Dispose(bool). Because the handle is zeroed
        /// after the first destroy, any later run does nothing.
        /// </summary>
        ~AisvinoPredictor() { Dispose(false); }

        public void Dispose() { Dispose(true); }

        /// <summary>
        /// True only after a LoadModel whose native load succeeded, and only until Dispose.
        /// </summary>
        public bool CheckSession(){ return m_bCheckSession; } 

        /// <summary>
        /// Copies the device ids into a temporary unmanaged int array, loads the model, and frees
        /// the array as soon as load_model returns, so any pointer to it is invalid afterwards. A
        /// null list throws NullReferenceException before anything is allocated. With a zero handle
        /// nothing happens and the flag keeps its value.
        /// </summary>
        public void LoadModel(String strModelPath, List<int> lstDeviceList)
        {
            if (m_PredictWrapper != IntPtr.Zero)
            {
                // Elements are sizeof(int) = 4 bytes apart, so ids {0, 1} fill an 8-byte block.
                IntPtr ptrDeviceList = MarshalManagedArray2UnmanagedArrayBySize(lstDeviceList.ToArray(), lstDeviceList.Count, sizeof(int));
                bool success = load_model(m_PredictWrapper, strModelPath, ptrDeviceList, lstDeviceList.Count);
                Marshal.FreeHGlobal(ptrDeviceList);
                // A failed load sets the flag to false even if an earlier load succeeded.
                m_bCheckSession = success;
    
            }
        }

        /// <summary>
        /// Allocates size * num bytes and writes element i at offset i * size. For example, ids {0,
        /// 2} with size 4 give an 8-byte block holding 0 at offset 0 and 2 at offset 4. num 0 makes
        /// a zero-length allocation, and num above the array length throws
        /// IndexOutOfRangeException. The caller frees the block with FreeHGlobal.
        /// </summary>
        private IntPtr MarshalManagedArray2UnmanagedArrayBySize<T>(T[] managedArray, int num, int size)
        {
            IntPtr pUnmanagedArray = Marshal.AllocHGlobal(size * num);

            for (int i = 0; i < num; i++)
            {
                Marshal.StructureToPtr(managedArray[i], pUnmanagedArray + i * size, true);
            }

            return pUnmanagedArray;
        }

        /// <summary>
        /// Runs inference on a copy of the image. Returns an empty result with status AisvEmptyData
        /// when Data is null; returns AisvNotLoaded when the handle is zero, an exception is thrown
        /// or native predict returns false.
        /// </summary>
        public AisvPredictInfo Predict(AisvImage image)
        {
            // Starts with zero status and null lists; every exit path below overwrites the status.
            AisvPredictInfo predictInfo = new AisvPredictInfo();
            if (m_PredictWrapper != IntPtr.Zero)
            {
                try
                {
                    // This check runs before any unmanaged allocation, so the early return needs
                    // no cleanup.
                    if (image.Data == null)
                    {
                        Console.WriteLine("Data is NULL, Please Check Your Input.");
                        predictInfo.predict_status = AisvStatus.AisvEmptyData;
                        return predictInfo;
                    }
                    // Copies the pixel bytes into a new HGlobal block, which FreeImage releases
                    // after the native call.
                    CImage cImage = ConvertImage2CImage(image);
                    CPredictInfo c_PredictInfo = new CPredictInfo();
                    // The block starts from a default CPredictInfo, and native predict writes its
                    // results over it.
                    IntPtr ptr_c_PredictInfo = Marshal.AllocHGlobal(Marshal.SizeOf(c_PredictInfo));
                    Marshal.StructureToPtr(c_PredictInfo, ptr_c_PredictInfo, false);
                    IntPtr ptr_c_Image = Marshal.AllocHGlobal(Marshal.SizeOf(cImage));
                    Marshal.StructureToPtr(cImage, ptr_c_Image, false);

                    if (predict(m_PredictWrapper, ptr_c_Image, ptr_c_PredictInfo))
                    {
                        // Read back only on success; on failure an empty result with status
                        // AisvNotLoaded is returned.
                        c_PredictInfo = (CPredictInfo)Marshal.PtrToStructure(ptr_c_PredictInfo, typeof(CPredictInfo));
                        predictInfo = ConvertCPredictInfo2PredictInfo(c_PredictInfo);
                        // The native library frees the mask buffers it allocated, now that
                        // ConvertCPredictInfo2PredictInfo has copied them into managed arrays.
                        free_predictinfo(ptr_c_PredictInfo);
                    }
                    else
                    {
                        predictInfo.predict_status = AisvStatus.AisvNotLoaded;
                    }
                    // The input pixel copy is released only here, after predict no longer needs
                    // it, followed by the two struct blocks.
                    FreeImage(cImage);
                    Marshal.FreeHGlobal(ptr_c_Image);
                    Marshal.FreeHGlobal(ptr_c_PredictInfo);
                    return predictInfo;
                }
                catch (Exception e)
                {
                    // The exception is logged and control falls through to the AisvNotLoaded
                    // return below.
                    Console.WriteLine(e.StackTrace);
                }
            }
            // Reached when the handle is zero or an exception was caught, so the status alone
            // cannot tell those cases apart.
            predictInfo.predict_status = AisvStatus.AisvNotLoaded;
            return predictInfo;
        }

        /// <summary>
        /// Sends the image and an AisvPredictInfo, usually one returned by Predict, to the native
        /// side and returns the image it produces, copied into managed memory. show_text is passed
        /// through unchanged. A zero handle or null Data gives an empty AisvImage.
        /// </summary>
        public AisvImage VisualizeResult(AisvImage image, AisvPredictInfo predictInfo, bool show_text = false)
        {
            if (m_PredictWrapper != IntPtr.Zero)
            {
                if (image.Data == null)
                {
                    Console.WriteLine("Data is NULL, Please Check Your Input.");
                    return new AisvImage();
                }
                CImage cImage = ConvertImage2CImage(image);
                // Converting back allocates fresh HGlobal copies of any masks that have Data;
                // FreePredictInfo releases them below.
                CPredictInfo cPredictInfo = ConvertPredictInfo2CPredictInfo(predictInfo);
                IntPtr ptr_c_PredictInfo = Marshal.AllocHGlobal(Marshal.SizeOf(cPredictInfo));
                Marshal.StructureToPtr(cPredictInfo, ptr_c_PredictInfo, false);
                IntPtr ptr_c_Image = Marshal.AllocHGlobal(Marshal.SizeOf(cImage));
                Marshal.StructureToPtr(cImage, ptr_c_Image, false);

                CImage resultImage = visualize_result(m_PredictWrapper, ptr_c_Image, ptr_c_PredictInfo, show_text);
                // Copied before freeing, since the native buffer is gone after FreeNativeImage.
                AisvImage result = ConvertCImage2Image(resultImage);
                // Three owners are released in turn: the managed input copy through FreeImage, the
                // native result through free_image, and the mask copies through FreePredictInfo.
                FreeImage(cImage);
                FreeNativeImage(resultImage);
                FreePredictInfo(cPredictInfo);
                Marshal.FreeHGlobal(ptr_c_Image);
                Marshal.FreeHGlobal(ptr_c_PredictInfo);
                return result;
            }
            return new AisvImage();
        }

        /// <summary>
        /// The struct is read back whether or not the call succeeded. On failure its fields hold
        /// the defaults written before the call unless the native side changed them, so only the
        /// bool return reports success. The strings are copied out of the 32-character inline
        /// buffers.
        /// </summary>
        public bool GetModelInfo(out AisvModelInfo modelInfo)
        {
            modelInfo = new AisvModelInfo();
            if (m_PredictWrapper != IntPtr.Zero)
            {
                CModelInfo cModelInfo = new CModelInfo();
                IntPtr ptr_c_modelInfo = Marshal.AllocHGlobal(Marshal.SizeOf(cModelInfo));
                Marshal.StructureToPtr(cModelInfo, ptr_c_modelInfo, false);
                bool success = get_model_info(m_PredictWrapper, ptr_c_modelInfo);
                cModelInfo = (CModelInfo)Marshal.PtrToStructure(ptr_c_modelInfo, typeof(CModelInfo));
                modelInfo.ModelType = (ModelType)cModelInfo.ModelType;
                modelInfo.ModelStatus = (AisvStatus)cModelInfo.ModelStatus;
                modelInfo.ProjectName = cModelInfo.ProjectName;
                modelInfo.TaskName = cModelInfo.TaskName;
                modelInfo.ProjectVersion = cModelInfo.ProjectVersion;
                modelInfo.ModeType = (ModeType)cModelInfo.ModeType;
                Marshal.FreeHGlobal(ptr_c_modelInfo);
                return success;
            }
            return false;
        }

        /// <summary>
        /// Copies the first Size of the 256 inline items. As in GetModelInfo, the list is built
        /// even when success is false, and a Size above 256 throws IndexOutOfRangeException on the
        /// fixed array.
        /// </summary>
        public bool GetCategoryInfo(out AisvCategoryInfo categoryInfo)
        {
            categoryInfo = new AisvCategoryInfo();
            if (m_PredictWrapper != IntPtr.Zero)
            {
                CAisvCategoryInfo cCategoryInfo = new CAisvCategoryInfo();
                IntPtr ptr_c_CategoryInfo = Marshal.AllocHGlobal(Marshal.SizeOf(cCategoryInfo));
                Marshal.StructureToPtr(cCategoryInfo, ptr_c_CategoryInfo, false);
                bool success = get_category_info(m_PredictWrapper, ptr_c_CategoryInfo);
                cCategoryInfo = (CAisvCategoryInfo)Marshal.PtrToStructure(ptr_c_CategoryInfo, typeof(CAisvCategoryInfo));
                // categoryInfo was just created, so this test is always true; the result gets a
                // non-null list even when there are zero categories.
                if (categoryInfo.CategoryList == null) categoryInfo.CategoryList = new List<AisvCategoryItem>();
                int nCategorySize = cCategoryInfo.Size;
                for (int i = 0; i < nCategorySize; i++)
                {
                    CAisvCategoryItem itemNode = cCategoryInfo.CategoryList[i];
                    AisvCategoryItem item = new AisvCategoryItem();
                    item.Index = itemNode.Index;
                    // FromArgb with three ints gives an opaque color with alpha 255 and throws for
                    // any channel outside 0 to 255.
                    item.Color = System.Drawing.Color.FromArgb(itemNode.Color.R, itemNode.Color.G, itemNode.Color.B);
                    item.Name = itemNode.Name;
                    item.Threshold = itemNode.Threshold;
                    categoryInfo.CategoryList.Add(item);
                }
                categoryInfo.Size = cCategoryInfo.Size;
                Marshal.FreeHGlobal(ptr_c_CategoryInfo);
                return success;
            }
            return false;
        }

        /// <summary>
        /// Native read_image loads the file at the path. The result is copied into managed bytes
        /// and the native buffer is freed at once, so the returned AisvImage holds nothing native.
        /// A zero data pointer yields an image with null Data.
        /// </summary>
        public AisvImage ReadImage(String strImgPath)
        {
            if (m_PredictWrapper != IntPtr.Zero)
            {
                var cImage = read_image(m_PredictWrapper, strImgPath);
                AisvImage image = ConvertCImage2Image(cImage);
                FreeNativeImage(cImage);
                return image;
            }
            return new AisvImage();
        }

        /// <summary>
        /// Has no handle check, so it works before LoadModel and after Dispose. A null bitmap
        /// returns a default AisvImage with null Data; otherwise BitmapConverter.ToAisvImage does
        /// the work.
        /// </summary>
        public  AisvImage ConvertBitmapToImage(System.Drawing.Bitmap bitmap)
        {
            AisvImage image = new AisvImage();          
            if (bitmap == null)
            {
                return image;
            }
            image = Dravator.BitmapConverter.ToAisvImage(bitmap);         
            return image;
        }

        /// <summary>
        /// Picks the conversion code from the channel count: 1 uses NONE, 3 uses RGB2BGR and 4 uses
        /// RGBA2BGRA. Any other count is logged and returns null, as does null Data. Like
        /// ConvertBitmapToImage, it needs no handle.
        /// </summary>
        public  Bitmap ConvertImageToBitmap(AisvImage image)
        {
            if (image.Data == null)
            {
                return null;
            }
            int channel = image.Channel;
            System.Drawing.Bitmap bitmap = null;
            switch (channel)
            {
                case 1:
                    bitmap = Dravator.BitmapConverter.ToBitmap(image, ColorConversionCodes.NONE);
                    break;
                case 3:
                    bitmap = Dravator.BitmapConverter.ToBitmap(image, ColorConversionCodes.RGB2BGR);
                    break;
                case 4:
                    bitmap = Dravator.BitmapConverter.ToBitmap(image, ColorConversionCodes.RGBA2BGRA);
                    break;
                default:
                    Console.WriteLine("[Image] " +"Not support channel: " + channel.ToString());
                    break;
            }
            return bitmap;
        }

        /// <summary>
        /// Does nothing, without reporting it, when the handle is zero.
        /// </summary>
        public void SaveLog(bool bSaveLog)
        {
            if (m_PredictWrapper != IntPtr.Zero)
            {
                save_log(m_PredictWrapper,bSaveLog);
            }
        }

        /// <summary>
        /// Returns false both when the handle is zero and when the native call returns false.
        /// </summary>
        public bool SetCategoryThreshold(int nIndex, float fThrehold)
        {
            if (m_PredictWrapper != IntPtr.Zero)
            {
                return set_category_threshold(m_PredictWrapper, nIndex, fThrehold);
            }
            return false;
        }

        /// <summary>
        /// The native bool result is discarded, so the caller cannot see whether the mode was
        /// applied.
        /// </summary>
        public void EnableAnoFastMode(bool bIsFastMode)
        {
            if (m_PredictWrapper != IntPtr.Zero)
            {
                enable_ano_fast_mode(m_PredictWrapper, bIsFastMode);
            }
        }

        /// <summary>
        /// The return value of get_device is ignored, and the list is built from whatever Size
        /// reads back. At most 16 entries fit, and a larger Size throws IndexOutOfRangeException.
        /// With a zero handle the result has a null DeviceList, whereas a valid handle always gives
        /// a non-null list.
        /// </summary>
        public DeviceInfo GetDevices()
        {
            DeviceInfo devicelist = new DeviceInfo();
            if (m_PredictWrapper != IntPtr.Zero)
            {
                CDeviceInfo cDeviceInfo = new CDeviceInfo();
                IntPtr ptr_cDeviceInfo = Marshal.AllocHGlobal(Marshal.SizeOf(cDeviceInfo));
                Marshal.StructureToPtr(cDeviceInfo, ptr_cDeviceInfo, false);
                get_device(m_PredictWrapper, ptr_cDeviceInfo);
                cDeviceInfo = (CDeviceInfo)Marshal.PtrToStructure(ptr_cDeviceInfo, typeof(CDeviceInfo));
                if (devicelist.DeviceList == null) devicelist.DeviceList = new List<DeviceItem>();
                int nDeviceSize = cDeviceInfo.Size;
                for (int i = 0; i < nDeviceSize; i++)
                {
                    CDeviceItem deviceNode = cDeviceInfo.DeviceList[i];
                    DeviceItem item = new DeviceItem();
                    item.Id = deviceNode.Index;
                    item.Name = deviceNode.Name;
                    item.Supported = deviceNode.Supported;
                    devicelist.DeviceList.Add(item);
                }
                devicelist.Size = cDeviceInfo.Size;
                Marshal.FreeHGlobal(ptr_cDeviceInfo);
                return devicelist;
            }
            return new DeviceInfo();
        }

        /// <summary>
        /// Returns false once the handle is zero, for example after Dispose, even though
        /// check_dongle itself takes no handle.
        /// </summary>
        public bool CheckDongle()
        {
            if (m_PredictWrapper != IntPtr.Zero)
            {
                return  check_dongle();
            }
            return false;
        }

        /// <summary>
        /// Returns a managed copy of a blank native image, two bytes per sample for a 16-bit one.
        /// </summary>
        public  AisvImage CreateEmptyImage(int width, int height, int channel,  ImageDepth depth)
        {
            // The native side allocates the blank image; it is copied into managed bytes and freed
            // at once. depth crosses as its int value.
            if (m_PredictWrapper != IntPtr.Zero)
            {
                var cImage = create_empty_image(width, height, channel, (int)depth);
                AisvImage image = ConvertCImage2Image(cImage);
                FreeNativeImage(cImage);
                return image;
            }
            return new AisvImage();
        }

        /// <summary>
        /// Marshal.SizeOf on a byte is 1, so the block is Data.Length bytes; for example, 100x50x1
        /// gives 5000. Its size comes from Data.Length, not from Width*Height*Channel. A non-null
        /// but empty Data throws IndexOutOfRangeException at Data[0], and null Data returns a
        /// CImage with a zero pointer. The caller must release the block with FreeImage.
        /// </summary>
        private CImage ConvertImage2CImage(AisvImage image)
        {
            CImage cImage = new CImage();
            if (image.Data == null)
            {
                return cImage;
            } 
            cImage.w = image.Width;
            cImage.h = image.Height;
            cImage.c = image.Channel;
            cImage.data = Marshal.AllocHGlobal(Marshal.SizeOf(image.Data[0]) * image.Data.Length);
            Marshal.Copy(image.Data, 0, cImage.data, image.Data.Length);       
            return cImage;
        }

        /// <summary>
        /// Copies w*h*c bytes, e.g. 640x480x3 gives 921600, twice that for a 16-bit image. A zero
        /// data pointer yields an empty image whose Data is null.
        /// </summary>
        private  AisvImage ConvertCImage2Image(CImage cImage)
        {
            AisvImage image = new AisvImage();
            if (cImage.data == IntPtr.Zero)
            { 
                return image;
            }
            image.Width  = cImage.w;
            image.Height = cImage.h;
            image.Channel = cImage.c;
            int imageSize = image.Width * image.Height * image.Channel * (cImage.imageDepth == ImageDepth.ImageDepthUint16 ? 2 : 1);
            byte[] imageData = new byte[imageSize];
            Marshal.Copy(cImage.data, imageData, 0, imageSize);
            image.Data = imageData;
            return image;
        }

        // dispose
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
        /// Copies every section whatever the model type. Masks are deep-copied into managed arrays,
        /// which is what lets Predict call free_predictinfo right afterwards. Each list is built
        /// from the first Size or CategorySize entries of its 256-slot array, so a count above 256
        /// throws IndexOutOfRangeException.
        /// </summary>
        private AisvPredictInfo ConvertCPredictInfo2PredictInfo(CPredictInfo cPredictInfo)
        {
            AisvPredictInfo predictInfo = new AisvPredictInfo();
            // cls
            predictInfo.classificationInfo.CategoryID  =  cPredictInfo.classificationInfo.CategoryID;
            predictInfo.classificationInfo.Prob        =  cPredictInfo.classificationInfo.Prob;
            predictInfo.classificationInfo.Color       =  Color.FromArgb(cPredictInfo.classificationInfo.Color.R, cPredictInfo.classificationInfo.Color.G, cPredictInfo.classificationInfo.Color.B);
            predictInfo.classificationInfo.Name        =  cPredictInfo.classificationInfo.Name;
            // seg
            predictInfo.segmentationInfo.Mask = ConvertCImage2Image(cPredictInfo.segmentationInfo.Mask);
            if (predictInfo.segmentationInfo.CategoryList ==null) predictInfo.segmentationInfo.CategoryList = new List<AisvCategoryItem>();
            for (int i = 0; i < cPredictInfo.segmentationInfo.CategorySize; i++)
            {
                CAisvCategoryItem itemNode = cPredictInfo.segmentationInfo.CategoryList[i];
                AisvCategoryItem item = new AisvCategoryItem();
                item.Color = Color.FromArgb(itemNode.Color.R, itemNode.Color.G, itemNode.Color.B);
                item.Index = itemNode.Index;
                item.Name = itemNode.Name;
                item.Threshold = itemNode.Threshold;
                predictInfo.segmentationInfo.CategoryList.Add(item);
            }
            predictInfo.segmentationInfo.CategorySize = cPredictInfo.segmentationInfo.CategorySize;
            // objdetection
            if (predictInfo.objectdetectionInfo.ResultList == null) predictInfo.objectdetectionInfo.ResultList = new List<ObjectDetectionItem>();
            for (int i = 0; i < cPredictInfo.objectdetectionInfo.Size; i++)
            {
                CObjectDetectionItem itemNode = cPredictInfo.objectdetectionInfo.ResultList[i];
                ObjectDetectionItem item = new ObjectDetectionItem();
                item.CategoryID = itemNode.CategoryID;
                item.Color = Color.FromArgb(itemNode.Color.R, itemNode.Color.G, itemNode.Color.B);
                item.Height = itemNode.Height;
                item.Name = itemNode.Name;
                item.Prob = itemNode.Prob;
                item.TopLeftX = itemNode.TopLeftX;
                item.TopLeftY = itemNode.TopLeftY;
                item.Width = itemNode.Width;
                predictInfo.objectdetectionInfo.ResultList.Add(item);
            }
            predictInfo.objectdetectionInfo.Size = cPredictInfo.objectdetectionInfo.Size;
            // obb_objdetection
            if (predictInfo.orientedobjectdetectionInfo.ResultList == null) predictInfo.orientedobjectdetectionInfo.ResultList = new List<OrientedObjectDetectionItem>();
            for (int i = 0; i < cPredictInfo.orientedobjectdetectionInfo.Size; i++)
            {
                COrientedObjectDetectionItem itemNode = cPredictInfo.orientedobjectdetectionInfo.ResultList[i];
                OrientedObjectDetectionItem item = new OrientedObjectDetectionItem();
                item.CategoryID =  itemNode.CategoryID;
                item.Color      =  Color.FromArgb(itemNode.Color.R, itemNode.Color.G, itemNode.Color.B);
                item.Height     =  itemNode.Height;
                item.Name       =  itemNode.Name;
                item.Prob       =  itemNode.Prob;
                item.CenterX    =  itemNode.CenterX;
                item.CenterY    =  itemNode.CenterY;
                item.Angle      =  itemNode.Angle;
                item.Width      =  itemNode.Width;
                predictInfo.orientedobjectdetectionInfo.ResultList.Add(item);
            }
            predictInfo.orientedobjectdetectionInfo.Size = cPredictInfo.orientedobjectdetectionInfo.Size;
            // ano
            predictInfo.anomalydetectionInfo.CategoryID = cPredictInfo.anomalydetectionInfo.CategoryID;
            predictInfo.anomalydetectionInfo.Mask = ConvertCImage2Image(cPredictInfo.anomalydetectionInfo.Mask);
            predictInfo.anomalydetectionInfo.Color = Color.FromArgb(cPredictInfo.anomalydetectionInfo.Color.R, cPredictInfo.anomalydetectionInfo.Color.G, cPredictInfo.anomalydetectionInfo.Color.B);
            predictInfo.anomalydetectionInfo.Name = cPredictInfo.anomalydetectionInfo.Name;
            predictInfo.anomalydetectionInfo.Score = cPredictInfo.anomalydetectionInfo.Score;
            // status
            predictInfo.predict_status = (AisvStatus)cPredictInfo.status;
            return predictInfo;
        }

        /// <summary>
        /// Reverse conversion used by VisualizeResult. Each list becomes a fixed 256-element array
        /// whose first Size entries are filled. A Size larger than its list throws
        /// ArgumentOutOfRangeException, and one above 256 throws IndexOutOfRangeException. Names
        /// longer than the inline buffers are truncated when marshaled.
        /// </summary>
        private CPredictInfo ConvertPredictInfo2CPredictInfo(AisvPredictInfo predictInfo)
        {
            CPredictInfo cPredictInfo = new CPredictInfo();
            // cls
            cPredictInfo.classificationInfo.CategoryID = predictInfo.classificationInfo.CategoryID;
            cPredictInfo.classificationInfo.Prob = predictInfo.classificationInfo.Prob;
            cPredictInfo.classificationInfo.Color.R = predictInfo.classificationInfo.Color.R;
            cPredictInfo.classificationInfo.Color.G = predictInfo.classificationInfo.Color.G;
            cPredictInfo.classificationInfo.Color.B = predictInfo.classificationInfo.Color.B;
            cPredictInfo.classificationInfo.Name = predictInfo.classificationInfo.Name;
            // seg
            if (predictInfo.segmentationInfo.Mask.Data != null)
            {
                cPredictInfo.segmentationInfo.Mask = ConvertImage2CImage(predictInfo.segmentationInfo.Mask);
            }          
            cPredictInfo.segmentationInfo.CategoryList = new CAisvCategoryItem[256];
            for (int i = 0; i < predictInfo.segmentationInfo.CategorySize; i++)
            {
                AisvCategoryItem itemNode = predictInfo.segmentationInfo.CategoryList[i];
                CAisvCategoryItem item = new CAisvCategoryItem();
                item.Color.R = itemNode.Color.R;
                item.Color.G = itemNode.Color.G;
                item.Color.B = itemNode.Color.B;
                item.Index = itemNode.Index;
                item.Name = itemNode.Name;
                item.Threshold = itemNode.Threshold;
                cPredictInfo.segmentationInfo.CategoryList[i] = item;
            }
            cPredictInfo.segmentationInfo.CategorySize = predictInfo.segmentationInfo.CategorySize;
            //Object detection
            cPredictInfo.objectdetectionInfo.ResultList = new CObjectDetectionItem[256];
            for (int i = 0; i < predictInfo.objectdetectionInfo.Size; i++)
            {
                ObjectDetectionItem itemNode = predictInfo.objectdetectionInfo.ResultList[i];
                CObjectDetectionItem item = new CObjectDetectionItem();
                item.CategoryID = itemNode.CategoryID;
                item.Color.R = itemNode.Color.R;
                item.Color.G = itemNode.Color.G;
                item.Color.B = itemNode.Color.B;
                item.Height = itemNode.Height;
                item.Name = itemNode.Name;
                item.Prob = itemNode.Prob;

                item.TopLeftX = itemNode.TopLeftX;
                item.TopLeftY = itemNode.TopLeftY;
                item.Width = itemNode.Width;
                cPredictInfo.objectdetectionInfo.ResultList[i] = item;
            }
            cPredictInfo.objectdetectionInfo.Size = predictInfo.objectdetectionInfo.Size;
            // ano
            cPredictInfo.anomalydetectionInfo.CategoryID = predictInfo.anomalydetectionInfo.CategoryID;
            if (predictInfo.anomalydetectionInfo.Mask.Data != null)
            {
                cPredictInfo.anomalydetectionInfo.Mask = ConvertImage2CImage(predictInfo.anomalydetectionInfo.Mask);
            }
            cPredictInfo.anomalydetectionInfo.Color.R = predictInfo.anomalydetectionInfo.Color.R;
            cPredictInfo.anomalydetectionInfo.Color.G = predictInfo.anomalydetectionInfo.Color.G;
            cPredictInfo.anomalydetectionInfo.Color.B = predictInfo.anomalydetectionInfo.Color.B;
            cPredictInfo.anomalydetectionInfo.Name = predictInfo.anomalydetectionInfo.Name;
            cPredictInfo.anomalydetectionInfo.Score = predictInfo.anomalydetectionInfo.Score;
            //Obb Object detection 
            cPredictInfo.orientedobjectdetectionInfo.ResultList = new COrientedObjectDetectionItem[256];
            for (int i = 0; i < predictInfo.orientedobjectdetectionInfo.Size; i++)
            {
                OrientedObjectDetectionItem itemNode = predictInfo.orientedobjectdetectionInfo.ResultList[i];
                COrientedObjectDetectionItem item = new COrientedObjectDetectionItem();
                item.CategoryID = itemNode.CategoryID;
                item.Color.R = itemNode.Color.R;
                item.Color.G = itemNode.Color.G;
                item.Color.B = itemNode.Color.B;
                item.Height = itemNode.Height;
                item.Name = itemNode.Name;
                item.Prob = itemNode.Prob;
                item.CenterX = itemNode.CenterX;
                item.CenterY = itemNode.CenterY;
                item.Width = itemNode.Width;
                item.Angle = itemNode.Angle;
                cPredictInfo.orientedobjectdetectionInfo.ResultList[i] = item;
            }
            cPredictInfo.orientedobjectdetectionInfo.Size = predictInfo.orientedobjectdetectionInfo.Size;
            cPredictInfo.status = (int)predictInfo.predict_status;
            return cPredictInfo;
        }

        /// <summary>
        /// Only for blocks from ConvertImage2CImage, which come from AllocHGlobal; images the
        /// native side allocated go to FreeNativeImage instead. A zero pointer is ignored.
        /// </summary>
        private void FreeImage(CImage cImage)
        {
            if (cImage.data != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(cImage.data);
                cImage.data = IntPtr.Zero;
            }
        }

        /// <summary>
        /// An image that the native library allocated goes back to its own FreeImage.
        /// </summary>
        private void FreeNativeImage(CImage cImage)
        {
            // free_image takes a pointer to the struct, so the struct is copied into a temporary
            // block, passed, and the block released. Only the pixel buffer inside belongs to the
            // native side.
            IntPtr ptr_c_Image = Marshal.AllocHGlobal(Marshal.SizeOf(cImage));
            Marshal.StructureToPtr(cImage, ptr_c_Image, false);
            free_image(ptr_c_Image);
            Marshal.FreeHGlobal(ptr_c_Image);
        }

        /// <summary>
        /// The masks are the only HGlobal allocations ConvertPredictInfo2CPredictInfo makes; names
        /// and item arrays are inline and need no release.
        /// </summary>
        private void FreePredictInfo(CPredictInfo cPredictInfo)
        {
            FreeImage(cPredictInfo.segmentationInfo.Mask);
            FreeImage(cPredictInfo.anomalydetectionInfo.Mask);
        }
    }
}
