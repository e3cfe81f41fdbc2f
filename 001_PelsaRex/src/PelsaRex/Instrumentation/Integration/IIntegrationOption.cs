/*
 * Named integration option with a logo path that serializes itself to XML through
 * IXmlSerializable.
 */
using System.Xml.Serialization;

namespace PelsaRex.Instrumentation.Integration
{
    public interface IIntegrationOption : IXmlSerializable
    {
        string IntegrationName { get; }
        string LogoFilePath { get; }
    }
}
