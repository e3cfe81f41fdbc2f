using System;
using System.Collections.Generic;

namespace PelsaRex.Instrumentation.Integration
{
    /// <summary>
    /// The app's one sign-in option per site.
    /// </summary>
    public class IntegrationSettings
    {
        private static readonly Lazy<IntegrationSettings> _instance = new Lazy<IntegrationSettings>(() => new IntegrationSettings());
        private readonly Dictionary<Type, CommonIntegrationOption> _options = new Dictionary<Type, CommonIntegrationOption>();

        public static IntegrationSettings Instance
        {
            get { return _instance.Value; }
        }

        public T GetIntegrationOption<T>() where T : CommonIntegrationOption, new()
        {
            lock (_options)
            {
                CommonIntegrationOption option;
                if (!_options.TryGetValue(typeof(T), out option))
                {
                    option = new T();
                    _options[typeof(T)] = option;
                }
                return (T)option;
            }
        }

        public void SetIntegrationOption<T>(T option) where T : CommonIntegrationOption
        {
            if (option == null)
                return;
            lock (_options)
            {
                _options[option.GetType()] = option;
            }
        }
    }
}
