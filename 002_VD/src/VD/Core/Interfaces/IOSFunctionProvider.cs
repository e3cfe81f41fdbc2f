namespace VD.Core.Interfaces
{
    /// <summary>
    /// The part of the app that gives the functions of the operating system that the core asks the app for.
    /// </summary>
    public interface IOSFunctionProvider
    {
    }
}
