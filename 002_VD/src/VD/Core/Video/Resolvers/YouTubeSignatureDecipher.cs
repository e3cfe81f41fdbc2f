using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using VD.Core.Helpers;
using VD.Core.Models;

namespace VD.Core.Video.Resolvers
{
    /// <summary>
    /// Undoes the scrambling of a stream signature the way the site's player script does it: the
    /// script's signature function splits the text into characters and calls, in turn, helpers
    /// that reverse the array, cut off its start, or swap its first element with another.
    /// </summary>
    public class YouTubeSignatureDecipher
    {
        private static readonly Regex FunctionNamePattern = new Regex(
            @"(?:\b|[^a-zA-Z0-9$])([a-zA-Z0-9$]{1,4})\s*=\s*function\(\s*a\s*\)\s*\{\s*a\s*=\s*a\.split\(\s*""""\s*\)");

        private readonly string _playerSource;

        /// <summary>
        /// playerSource is the player's address or a page that names it; it is read when
        /// DecodeSignature is given no script.
        /// </summary>
        public YouTubeSignatureDecipher(string playerSource)
        {
            _playerSource = playerSource;
        }

        /// <summary>
        /// Returns the signature unchanged when no script holds a signature function.
        /// </summary>
        public string DecodeSignature(string signature, string jsScript, bool useApi, string baseUrl)
        {
            if (string.IsNullOrEmpty(signature))
            {
                return signature;
            }
            string script = string.IsNullOrEmpty(jsScript) ? LoadPlayerScript(baseUrl) : jsScript;
            if (string.IsNullOrEmpty(script))
            {
                return signature;
            }
            var nameMatch = FunctionNamePattern.Match(script);
            if (!nameMatch.Success)
            {
                return signature;
            }
            string name = Regex.Escape(nameMatch.Groups[1].Value);
            var bodyMatch = Regex.Match(script, name + @"\s*=\s*function\(\s*a\s*\)\s*\{(?<body>[^}]*)\}");
            if (!bodyMatch.Success)
            {
                return signature;
            }
            var calls = Regex.Matches(bodyMatch.Groups["body"].Value, @"([a-zA-Z0-9$]+)\.([a-zA-Z0-9$]+)\(\s*a\s*,\s*(\d+)\s*\)");
            if (calls.Count == 0)
            {
                return signature;
            }
            var operations = ReadHelperObject(script, calls[0].Groups[1].Value);
            var chars = signature.ToCharArray().ToList();
            foreach (Match call in calls)
            {
                string operation;
                if (!operations.TryGetValue(call.Groups[2].Value, out operation))
                {
                    return signature;
                }
                int argument = int.Parse(call.Groups[3].Value);
                switch (operation)
                {
                    case "reverse":
                        chars.Reverse();
                        break;
                    case "splice":
                        chars.RemoveRange(0, Math.Min(argument, chars.Count));
                        break;
                    case "swap":
                        int index = argument % chars.Count;
                        char first = chars[0];
                        chars[0] = chars[index];
                        chars[index] = first;
                        break;
                }
            }
            return new string(chars.ToArray());
        }

        /// <summary>
        /// Maps each method of the helper object to what it does: reverse, splice or swap.
        /// </summary>
        private static Dictionary<string, string> ReadHelperObject(string script, string objectName)
        {
            var operations = new Dictionary<string, string>();
            var objectMatch = Regex.Match(script, @"var\s+" + Regex.Escape(objectName) + @"\s*=\s*\{(?<body>.*?)\};", RegexOptions.Singleline);
            if (!objectMatch.Success)
            {
                return operations;
            }
            foreach (Match method in Regex.Matches(objectMatch.Groups["body"].Value,
                @"([a-zA-Z0-9$]+)\s*:\s*function\([^)]*\)\s*\{(?<code>[^}]*)\}"))
            {
                string code = method.Groups["code"].Value;
                string operation = code.Contains("reverse") ? "reverse" : code.Contains("splice") ? "splice" : "swap";
                operations[method.Groups[1].Value] = operation;
            }
            return operations;
        }

        private string LoadPlayerScript(string baseUrl)
        {
            if (string.IsNullOrEmpty(_playerSource))
            {
                return null;
            }
            string playerUrl = _playerSource;
            if (!playerUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) && !playerUrl.StartsWith("//", StringComparison.Ordinal))
            {
                string path = StringHelper.JustAfter(_playerSource, "/s/player/", "\"");
                if (string.IsNullOrEmpty(path))
                {
                    return null;
                }
                playerUrl = "https://www.youtube.com/s/player/" + path;
            }
            else if (playerUrl.StartsWith("//", StringComparison.Ordinal))
            {
                playerUrl = "https:" + playerUrl;
            }
            try
            {
                return new HttpHelper().GetData(new ResourceLocation(playerUrl) { Referer = baseUrl }, 35000, USERAGENTS.Default);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
