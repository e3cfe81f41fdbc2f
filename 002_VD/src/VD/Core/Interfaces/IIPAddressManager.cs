namespace VD.Core.Interfaces
{
    /// <summary>
    /// The part of the app that tells the network addresses of this machine.
    /// </summary>
    public interface IIPAddressManager
    {
    }
}
