namespace PelsaRex.Wrapper
{
    /// <summary>
    /// Node.js, which yt-dlp uses to solve the sites' script challenges; it is deployed beside yt-dlp.
    /// </summary>
    public static class NodeWrapper
    {
        public const string ToolFileName = "node.exe";

        public static string ToolPath
        {
            get { return ToolDeployer.GetToolPath(ToolFileName); }
        }

        public static bool EnsureToolDeployed()
        {
            return ToolDeployer.EnsureDeployed(ToolFileName);
        }
    }
}
