/*
 * User choices after an invalid key: cancel, purchase or contact support.
 */
namespace PelsaRex.UI.Windows
{
    public enum InvalidKeyResponse
    {
        Cancel,
        Purchase,
        Support
    }
}
