/*
 * Chooses one ILicenseHelper for the process and caches it. The first read of LicenseHelper asks
 * the licensing service, through a shared KeyForge, which engine to use. It then builds the
 * matching helper and calls Init on it. If the service call throws or does not report success, the
 * choice falls back to whether KeyForge license data exists in the registry.
 */
using Newtonsoft.Json.Linq;
using System;
using VD.Core.ErrorManagement;

namespace PelsaRex.Licensing
{
    public static class LicenseFactory
    {
        static readonly string PROCESSORAPI = "https://licensing.example/api/{0}/processor";

        private static LicenseEngineType LicenseEngine = LicenseEngineType.LimeLM;
        private static ILicenseHelper _licenseHelperInstance;
        /// <summary>
        /// Here this KeyForge serves only the engine lookup and the registry check. It is separate
        /// from the one that KeyForgeLicenseHelper.Init creates.
        /// </summary>
        private static KeyForge _keyForgeInstance;
        public static KeyForge keyForge
        {
            get
            {
                if (_keyForgeInstance == null)
                    _keyForgeInstance = new KeyForge();

                return _keyForgeInstance;
            }
        }

        public static ILicenseHelper LicenseHelper
        {
            get
            {
                // The field is assigned before Init runs. If Init throws, later reads return the
                // cached helper without running Init again.
                if (_licenseHelperInstance == null)
                {
                    _licenseHelperInstance = Create();
                    _licenseHelperInstance.Init();
                }
                return _licenseHelperInstance;
            }
        }

        private static ILicenseHelper Create()
        {
            LicenseEngineType leServer = getAvailableLicenseProcessor;
            switch (leServer)
            {
                case LicenseEngineType.Keyforge:
                    return new KeyForgeLicenseHelper();
                case LicenseEngineType.LimeLM:
                    return new LimeLMLicenseHelper();
                default:
                    // Reached only for an enum value other than the two handled above.
                    throw new NotSupportedException("Unknown license engine.");
            }
        }

        private static LicenseEngineType getAvailableLicenseProcessor
        {
            get
            {
                try
                {
                    string returnedData = keyForge.GetLicenseProcessorEngine();
                    JObject wsresponse = JObject.Parse(returnedData);
                    LogManager.Instance.Add(new LogItem { Type = LogItemType.Debugging, Description = "LicenseFactory.GetAvailableLicenseProcessor Response: " + wsresponse.ToString(), Occured = DateTime.Now });
                    // A response without "status" or "data.processor" throws
                    // NullReferenceException, which the catch below turns into the registry
                    // fallback.
                    if (wsresponse["status"].Value<string>() == "success")
                    {
                        var processorstring = wsresponse["data"]["processor"].Value<string>();
                        LicenseEngineType processor;
                        // Parsing ignores case, so "keyforge" gives Keyforge. The TryParse result
                        // is ignored: an unknown string leaves the enum's zero value, and Create
                        // then maps or rejects it.
                        Enum.TryParse(processorstring, true, out processor);
                        return processor;
                    }
                    else
                    {
                        return LicenseEngineFallback();
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Description = "Processor Error: " + ex.Message, Occured = DateTime.Now });
                    return LicenseEngineFallback();
                }
            }
        }

        private static LicenseEngineType LicenseEngineFallback()
        {
            // Existing KeyForge data in the registry selects KeyForge. Otherwise the choice falls
            // back to LimeLM.
            bool keyForgeData = keyForge.IsLicenseInfoExistinRegistry();
            if (keyForgeData)
            {
                return LicenseEngineType.Keyforge;
            }
            else
                return LicenseEngineType.LimeLM;
        }
    }
}
