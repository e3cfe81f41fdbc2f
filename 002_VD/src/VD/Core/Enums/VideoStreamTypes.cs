namespace VD.Core.Enums
{
    public enum VideoStreamTypes
    {
        MP4,
        FLV,
        WebM,
        ThreeGP,
        AudioOnly,
        Local,

        // Kinds of stream that the first six don't name: a file type of their own, a stream that
        // a site's player serves as plain HTTP, one that joins a DASH video with its audio, a
        // YouTube stream, one whose type the resolver could not tell. Each has its own value and
        // no member shares one: BaseResolver.GetFileFormat takes Enum.GetName of the stream type
        // as the file extension, and with two names on one value .NET Framework's GetName may
        // give either.
        MP3,
        F4v,
        M4v,
        Avi,
        Http,
        DashVideoAudioCombined,
        Youtube,
        Unknown
    }
}
