// Stand-in for SharpVectors (SVG to WPF drawing): no SVG is parsed here; each read gives an empty
// drawing, so an SVG image shows nothing.
using System;
using System.Globalization;
using System.IO;
using System.Windows.Media;
using SharpVectors.Renderers.Wpf;

namespace SharpVectors.Renderers.Wpf
{
    public class WpfDrawingSettings
    {
        public bool IncludeRuntime { get; set; }

        public bool TextAsGeometry { get; set; }

        public bool OptimizePath { get; set; }

        public CultureInfo CultureInfo { get; set; } = CultureInfo.InvariantCulture;
    }
}

namespace SharpVectors.Converters
{
    public class FileSvgReader : IDisposable
    {
        private readonly WpfDrawingSettings _settings;

        public FileSvgReader(WpfDrawingSettings settings)
        {
            _settings = settings ?? new WpfDrawingSettings();
        }

        public DrawingGroup Read(Uri svgSource)
        {
            if (svgSource == null)
                throw new ArgumentNullException(nameof(svgSource));
            return new DrawingGroup();
        }

        public DrawingGroup Read(Stream svgStream)
        {
            if (svgStream == null)
                throw new ArgumentNullException(nameof(svgStream));
            return new DrawingGroup();
        }

        public void Dispose()
        {
        }
    }
}
