namespace VD.Core.Interfaces
{
    /// <summary>
    /// The part of the app that encrypts the token that the TalviNia service is asked with.
    /// </summary>
    public interface ITalviNiaTokenCryptor
    {
    }
}
