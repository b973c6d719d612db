/*
 * Contract that asynchronously supplies the directory name for external image uploads.
 */
using System.Threading.Tasks;

namespace Prinerel.Plugin.Net.Tlv.CheckExternalFile
{
    public interface IUploadDirNameGetter
    {
        Task<string> GetExternalImgUploadDir();
    }
}
