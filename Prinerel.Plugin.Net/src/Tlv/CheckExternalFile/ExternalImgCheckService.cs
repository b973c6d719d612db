/*
 * Checks one uploaded file by name and, when it can be identified as a debug string file or a
 * firmware image, renames it in place to a fixed canonical name. CheckExternalImage builds the
 * path from the upload directory given by IUploadDirNameGetter and rejects paths outside it or
 * missing files. It accepts the four image names as they are and sends .hex, .list and .lis files
 * to the string-file rename. Any other file is parsed as TLV data after a fixed-length prefix,
 * with a single manifest byte read as a fallback. The helpers change the shared result object by
 * ref, and that object starts out invalid. OnServiceBind must run before any check, because every
 * log call goes through the bound context.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using System.Collections.Generic;
using System.Linq;
using Prinerel.Data.Message;
using Prinerel.Plugin.Net.Tlv.Data.Json;
using Evdaren.Data.Software;
using Evdaren.Data.Tlv.Parser;
using Evdaren.Data.Tlv.Parser.Collection;
using Evdaren.Data.Tlv.Types;

namespace Prinerel.Plugin.Net.Tlv.CheckExternalFile
{
    [ServiceBinding("ExternalImgCheckService")]
    internal class ExternalImgCheckService : IWtfService
    {
        /// <summary>
        /// Only the ASCII byte length of this phrase is used: that many leading bytes are skipped
        /// before TLV parsing and before the manifest byte is located.
        /// </summary>
        private const string IMAGE_TLV_SKIP_PHRASE = "*WESTOPFORNOONE*";
        /// <summary>
        /// Counted after the skipped prefix. With the 16-byte phrase, the byte read is at index 16
        /// + 64 = 80, which is the 81st byte of the file.
        /// </summary>
        private const int CSS_MANIFEST_IMAGE_TYPE_OFFSET = 64;

        public static readonly string LMAC_STRING_FILE_NAME = "ucode_dbg_string.hex";
        public static readonly string UMAC_STRING_FILE_NAME = "umac_dbg_string.hex";
        public static readonly string MFU_STRING_FILE_NAME = "mfu_dbg_string.hex";
        public static readonly string TRM_STRING_FILE_NAME = "trm_dbg_string.list";

        /// <summary>
        /// Canonical image names; the rename helper uses them as targets through
        /// ImageTypeToFileNameDictionary.
        /// </summary>
        public static readonly string LMAC_EX_IMG_FILE_NAME = "lmac_out_d0.bin";
        public static readonly string uMAC_EX_IMG_FILE_NAME = "umac_out_d0.bin";
        public static readonly string VM_EX_IMG_FILE_NAME = "umac_out_d0_vm.bin";
        public static readonly string IML_EX_IMG_FILE_NAME = "umac_out_iml.bin";

        /// <summary>
        /// A file whose name matches one of these exactly, case-sensitively, is reported valid
        /// without being read.
        /// </summary>
        private readonly List<string> exImagesFileNames = new List<string>()
        {
            LMAC_EX_IMG_FILE_NAME, 
            uMAC_EX_IMG_FILE_NAME, 
            VM_EX_IMG_FILE_NAME, 
            IML_EX_IMG_FILE_NAME
        };

        /// <summary>
        /// Only these four types can be renamed. Looking up any other TLV image type throws
        /// KeyNotFoundException, which reaches the catch in CheckExternalImage and gives "Internal
        /// error".
        /// </summary>
        private readonly Dictionary<FwTlvDebugImageType, string> ImageTypeToFileNameDictionary = new Dictionary<FwTlvDebugImageType, string>()
        {
                    {FwTlvDebugImageType.ImageLoader, IML_EX_IMG_FILE_NAME}, {FwTlvDebugImageType.uMac, uMAC_EX_IMG_FILE_NAME}, {FwTlvDebugImageType.VM, VM_EX_IMG_FILE_NAME}, {FwTlvDebugImageType.LMac, LMAC_EX_IMG_FILE_NAME}
        };

        /// <summary>
        /// Computed once per instance; used as the count of bytes skipped in both the TLV read and
        /// the manifest read.
        /// </summary>
        private readonly int skipPhraseLength = Encoding.ASCII.GetBytes(IMAGE_TLV_SKIP_PHRASE).Length;

        /// <summary>
        /// String files that already carry one of these names are accepted without being moved.
        /// </summary>
        private readonly List<string> stringFileNames = new List<string>()
        {
            LMAC_STRING_FILE_NAME, UMAC_STRING_FILE_NAME, MFU_STRING_FILE_NAME, TRM_STRING_FILE_NAME
        };

        private readonly ITlvDataParser tlvDataParser;

        private readonly IUploadDirNameGetter uploadDirNameGetter;

        /// <summary>
        /// Null until OnServiceBind runs; every logging path, including the catch in
        /// CheckExternalImage, dereferences it.
        /// </summary>
        private IServiceContext serviceContext;

        /// <summary>
        /// Production constructor; the two-argument one lets the parser and the directory source be
        /// replaced.
        /// </summary>
        internal ExternalImgCheckService() : this(TlvDataParser.CreateNew(), UploadDirNameGetter.CreateNew())
        {
        }

        internal ExternalImgCheckService(ITlvDataParser tlvDataParser, IUploadDirNameGetter uploadDirNameGetter)
        {
            this.tlvDataParser = tlvDataParser;
            this.uploadDirNameGetter = uploadDirNameGetter;
        }

        public void Dispose()
        {
        }

        public void OnServiceBind(IServiceContext serviceContext)
        {
            this.serviceContext = serviceContext;
        }

        /// <summary>
        /// Steps run in order, and the first one that returns decides the result: containment,
        /// existence, a known image name, a string-file extension, then the TLV read and, only if
        /// that did not succeed, the manifest byte.
        /// </summary>
        [ServiceEndPointUrl("CheckExternalImage")]
        public async Task<ImgTlvCheckReturnedData> CheckExternalImage(ImgTlvCheckReceivedData imgTlvCheckReceivedData)
        {
            try
            {
                // A null name makes Path.Combine throw ArgumentNullException, which lands in the
                // catch below.
                var exFileName = imgTlvCheckReceivedData.externalImage;
                var uploadDir = await uploadDirNameGetter.GetExternalImgUploadDir();
                // Path.Combine returns exFileName by itself when it is rooted, and it keeps ".."
                // segments; the containment check that follows covers both cases.
                var exFilePath = Path.Combine(uploadDir, exFileName);

                var ret = new ImgTlvCheckReturnedData()
                {
                    FilePath = exFilePath, FileName = exFileName,
                    CallResult = new OperationMessage
                    {
                        Message = "External image is invalid", Result = false
                    }
                };

                // The result keeps the default "External image is invalid" message here.
                if (!IsInsideDirectory(uploadDir, exFilePath))
                {
                    serviceContext.Logger.Error($"External image file {exFilePath} is outside the upload directory");
                    return ret;
                }

                if (!File.Exists(exFilePath))
                {
                    serviceContext.Logger.Error($"External image file {exFilePath} does not exist");
                    ret.CallResult.Message = "External file does not exist";
                    return ret;
                }

                if (exImagesFileNames.Contains(exFileName))
                {
                    ret.CallResult = new OperationMessage
                    {
                        Message = "External image is valid", Result = true
                    };

                    return ret;
                }

                // Decided by extension only; RenameAndUpdateResult(ref) then picks the target name
                // from the file's prefix.
                if (IsStringsFile(exFileName))
                {
                    RenameAndUpdateResult(ref ret);
                    return ret;
                }

                // TLV is tried first; it sets Result to true only after a successful rename.
                UpdateImageDataFromTlv(exFilePath, ref ret);
                
                if (!ret.CallResult.Result)
                    UpdateImageFromCssManifest(exFilePath, ref ret);
                
                return ret;
            }
            catch (Exception e)
            {
                serviceContext.Logger.Error(e);
                // Every unexpected failure returns an empty FilePath and the received name,
                // whatever step was reached.
                return new ImgTlvCheckReturnedData()
                {
                    FilePath = "", FileName = imgTlvCheckReceivedData.externalImage,
                    CallResult = new OperationMessage {Message = "Internal error", Result = false}
                };
            }
        }

        /// <summary>
        /// Reads the whole file and takes one byte at the prefix length plus the offset. If the
        /// file is shorter than that, res is empty and res[0] throws outside the inner try, so the
        /// caller reports "Internal error".
        /// </summary>
        private void UpdateImageFromCssManifest(string exFilePath, ref ImgTlvCheckReturnedData ret)
        {
            var res = File.ReadAllBytes(exFilePath).Skip(skipPhraseLength + CSS_MANIFEST_IMAGE_TYPE_OFFSET).Take(1)
                .ToArray();
            var imageTypeVal = res[0];

            try
            {
                // Enum.ToObject does not reject undefined values, so such a byte reaches the
                // default case. The exception thrown there is caught below and only logged, and
                // ret stays invalid.
                var imageId = (CSS_IMAGE_ID_E) Enum.ToObject(typeof(CSS_IMAGE_ID_E), imageTypeVal);
                switch (imageId)
                {
                    // Only the IML and virtual-image ids lead to a rename; the UMAC, LMAC and
                    // invalid ids leave ret unchanged.
                    case CSS_IMAGE_ID_E.CSS_IML_IMAGE_ID:
                        RenameAndUpdateResult(exFilePath, FwTlvDebugImageType.ImageLoader, ref ret);
                        break;
                    case CSS_IMAGE_ID_E.CSS_VIRTUAL_IMAGE_ID:
                        RenameAndUpdateResult(exFilePath, FwTlvDebugImageType.VM, ref ret);
                        break;
                    case CSS_IMAGE_ID_E.CSS_UMAC_IMAGE_ID:
                        break;
                    case CSS_IMAGE_ID_E.CSS_LMAC_IMAGE_ID:
                        break;
                    case CSS_IMAGE_ID_E.CSS_INVALID_IMAGE_ID:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception e)
            {
                serviceContext.Logger.Error(e);
            }
        }

        /// <summary>
        /// Update external image data, rename if needed. 
        /// </summary>
        private void UpdateImageDataFromTlv(string exFilePath, ref ImgTlvCheckReturnedData ret)
        {
            // The skip is lazy; the parser receives the bytes that follow the prefix.
            var exFileData = File.ReadAllBytes(exFilePath).Skip(skipPhraseLength);

            IFwTlvStructsCollection tlvStructsCollection = tlvDataParser.GetAllTlvStructs(exFileData);
            foreach (var tlv in tlvStructsCollection)
            {
                // Only the first debug-info TLV counts, because of the break below; if there is
                // none, ret is left as it was so the manifest fallback runs.
                if (!(tlv is FwTlvTypeDbgInfo debugInfo))
                    continue;
                
                // The raw ImageType is cast without validation; an unmapped value fails in the
                // dictionary lookup inside RenameAndUpdateResult.
                var debugImageType = (FwTlvDebugImageType) Enum.ToObject(typeof(FwTlvDebugImageType),
                    debugInfo.ImageType);
                serviceContext.Logger.Debug($"External image type is {debugImageType}");

                RenameAndUpdateResult(exFilePath, debugImageType, ref ret);
                break;
            }
        }

        /// <summary>
        /// For string files: a name already canonical is reported valid without being moved, a name
        /// with no mapping leaves ret invalid, and any other name is moved onto its canonical name.
        /// </summary>
        private void RenameAndUpdateResult(ref ImgTlvCheckReturnedData ret)
        {
            var stringFileName = ret.FileName;
            if (stringFileNames.Contains(stringFileName))
            {
                ret.CallResult = new OperationMessage
                {
                    Message = "String file is valid", Result = true
                };
                return;
            }

            // For example, "UCODE_1.hex" maps to "ucode_dbg_string.hex".
            var newFileName = GetValidFileName(stringFileName);

            // An empty result means no rule matched, as with "foo.hex"; ret keeps its invalid
            // message.
            if (newFileName == "")
                return;

            var fileDir = Path.GetDirectoryName(ret.FilePath);
            var newFilePath = Path.Combine(fileDir, newFileName);

            try
            {
                // File.Move without overwrite throws when the target exists, so an earlier copy is
                // removed first and the new upload replaces it.
                if (File.Exists(newFilePath))
                    File.Delete(newFilePath);

                File.Move(ret.FilePath, newFilePath);
                serviceContext.Logger.Debug("String file was changed from " + ret.FilePath + " to " + newFilePath);
                
                // ret is updated only after the move succeeds; on failure it still points to the
                // original file and stays invalid.
                ret.FileName = newFileName;
                ret.FilePath = newFilePath;
                ret.CallResult = new OperationMessage
                {
                    Message = "String file is valid", Result = true
                };
            }
            catch (Exception e)
            {
                serviceContext.Logger.Debug("Failed to change " + ret.FilePath + " to " + newFilePath);
                serviceContext.Logger.Error(e);
            }
        }


        /// <summary>
        /// ".lis" and ".list" map to the trace list name, other names by case-insensitive prefix. For
        /// example, "Umac_x.hex" becomes "umac_dbg_string.hex". The order matters, so MFU is tested
        /// before UMAC.
        /// </summary>
        private static string GetValidFileName(string exFileName)
        {
            var validFileName = "";

            // The extension is tested before any prefix, so "mfu_x.list" becomes the trace list
            // name and not the MFU name.
            if (Path.GetExtension(exFileName).ToLower() is ".lis" or ".list")
            {
                validFileName = TRM_STRING_FILE_NAME;
            }
            else
            {
                if (exFileName.ToUpper().StartsWith("MFU"))
                    validFileName = MFU_STRING_FILE_NAME;
                else if (exFileName.ToUpper().StartsWith("UMAC"))
                    validFileName = UMAC_STRING_FILE_NAME;
                else if (exFileName.ToUpper().StartsWith("UCODE"))
                    validFileName = LMAC_STRING_FILE_NAME;
            }

            return validFileName;
        }

        /// <summary>
        /// Resolves both paths to full form and appends a trailing separator to the base. For
        /// example, base "/data/up" and path "/data/upload/a.bin" give a prefix of "/data/up/", so
        /// the result is false. The comparison is ordinal and case-sensitive, a path equal to the
        /// base itself fails, and an empty base means the current directory.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            var fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                !fullBase.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                fullBase += Path.DirectorySeparatorChar;

            return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.Ordinal);
        }

        private bool IsStringsFile(string exFileName)
        {
            // Lower-casing makes ".HEX" and ".Lis" count as string files.
            var ext = Path.GetExtension(exFileName).ToLower();
            return ext == ".hex" || ext == ".list" || ext == ".lis";
        }

        private void RenameAndUpdateResult(string exFilePath, FwTlvDebugImageType imageType,
            ref ImgTlvCheckReturnedData returnedData)
        {
            // The indexer throws KeyNotFoundException for a type that is not in the map.
            var newFileName = ImageTypeToFileNameDictionary[imageType];
            var exFileName = Path.GetFileName(exFilePath);

            // Returns without touching returnedData, so a file that already has the target name is
            // not marked valid here.
            if (exFileName == newFileName)
                return;

            var fileDir = Path.GetDirectoryName(exFilePath);
            var newFilePath = Path.Combine(fileDir, newFileName);

            try
            {
                // Same delete-then-move as the string-file rename: an existing target is replaced.
                if (File.Exists(newFilePath))
                    File.Delete(newFilePath);

                File.Move(exFilePath, newFilePath);
                serviceContext.Logger.Debug("External image was changed from " + exFilePath + " to " + newFilePath);

                returnedData.FileName = newFileName;
                returnedData.FilePath = newFilePath;
                returnedData.CallResult = new OperationMessage
                {
                    Message = "External image is valid", Result = true
                };
            }
            catch (Exception e)
            {
                serviceContext.Logger.Debug("Failed to change " + exFilePath + " to " + newFilePath);
                serviceContext.Logger.Error(e);
            }
        }
    }

    /// <summary>
    /// Gets the upload directory from a fixed local HTTP endpoint and caches the first answer that
    /// names an existing directory.
    /// </summary>
    public class UploadDirNameGetter : IUploadDirNameGetter
    {
        private const string GET_UPLOAD_DIR_URL = "http://localhost:8082/api/wificore/get_upload_dir";
        /// <summary>
        /// An empty string means no directory has been fetched yet; once it is set, it is returned
        /// without any further request.
        /// </summary>
        private string uploadDir = "";
        private System.Net.Http.HttpClient http_client;
        
        public async Task<string> GetExternalImgUploadDir() 
        {
            if (uploadDir != "")
                return uploadDir;

            // Up to three attempts, with no delay between them. Exceptions are swallowed, and an
            // answer naming a directory that does not exist counts as a failed attempt.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    string responseString = await http_client.GetStringAsync(GET_UPLOAD_DIR_URL);
                    if (responseString != null && Directory.Exists(responseString))
                    {
                        uploadDir = responseString;
                        break;
                    }
                }
                catch (System.Exception)
                {
                }
            }

            // This throws if every attempt fails, so no file is looked for in the current directory.
            if (uploadDir == "")
                throw new DirectoryNotFoundException("Cannot get the upload directory from " + GET_UPLOAD_DIR_URL);
            return uploadDir;
        }
        
        public UploadDirNameGetter()
        {
            // One HttpClient per instance, reused for every attempt.
            http_client = new System.Net.Http.HttpClient();
        }

        public static IUploadDirNameGetter CreateNew()
        {
            return new UploadDirNameGetter();
        }
    }
}
