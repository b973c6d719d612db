/*
 * Image identifiers with fixed values: 1 through 4, and 0xFF for invalid.
 */
namespace Prinerel.Plugin.Net.Tlv.CheckExternalFile
{
    internal enum CSS_IMAGE_ID_E
    {
        CSS_IML_IMAGE_ID = 1,
        CSS_UMAC_IMAGE_ID = 2,
        CSS_LMAC_IMAGE_ID = 3,
        CSS_VIRTUAL_IMAGE_ID = 4,
        CSS_INVALID_IMAGE_ID = 0xFF
    }
}
