/*
 * The two main action modes: a regular download or a flash download.
 */
namespace PelsaRex.UI.Enums
{
    public enum MainActionOptions
    {
        DOWNLOAD,
        FLASH_DOWNLOAD
    }
}
