/*
 * Defines a WPF pixel shader effect that loads a compiled shader from the application package. It
 * feeds the shader a source color, a target color and a tolerance as constants, and takes its
 * image through the Input sampler. Each dependency property maps to a fixed shader register, so a
 * change made in code or by binding reaches the shader through the registered callback. The
 * PixelShader object is static and shared by every instance.
 */
namespace PelsaRex.UI.Effect
{
    using System.Runtime;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Effects;

    public class ColorReplacerEffect : ShaderEffect
    {
        /// <summary>
        /// Sampler register 0 of the shader receives this brush.
        /// </summary>
        public static readonly DependencyProperty InputProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(ColorReplacerEffect), 0);

        /// <summary>
        /// Float constant register c0. The default is opaque yellow: alpha 255, red 255, green 255,
        /// blue 0.
        /// </summary>
        public static readonly DependencyProperty SrcColorProperty =
            DependencyProperty.Register("SrcColor", typeof(Color), typeof(ColorReplacerEffect),
                new UIPropertyMetadata(Color.FromArgb(255, 255, 255, 0), PixelShaderConstantCallback(0)));

        /// <summary>
        /// Constant register c1. The default is fully transparent black.
        /// </summary>
        public static readonly DependencyProperty TrgColorProperty =
            DependencyProperty.Register("TrgColor", typeof(Color), typeof(ColorReplacerEffect),
                new UIPropertyMetadata(Color.FromArgb(0, 0, 0, 0), PixelShaderConstantCallback(1)));

        /// <summary>
        /// Constant register c2, with a default of 0.01.
        /// </summary>
        public static readonly DependencyProperty ToleranceProperty =
           DependencyProperty.Register("Tolerance", typeof(float), typeof(ColorReplacerEffect),
               new UIPropertyMetadata(0.01f, PixelShaderConstantCallback(2)));

        /// <summary>
        /// Shared by all instances; the static constructor sets its source once.
        /// </summary>
        private static readonly PixelShader _pixelShader = new PixelShader();

        static ColorReplacerEffect()
        {
            _pixelShader.UriSource = PelsaRex.Instrumentation.Common.MakePackUri("Shaders/ColorReplacer.ps");
        }

        public ColorReplacerEffect()
        {
            this.PixelShader = _pixelShader;
            // The callbacks fire only when a value changes, so these calls push the current
            // values, defaults included, to the shader right away.
            this.UpdateShaderValue(InputProperty);
            this.UpdateShaderValue(SrcColorProperty);
            this.UpdateShaderValue(TrgColorProperty);
            this.UpdateShaderValue(ToleranceProperty);
        }

        public Brush Input
        {
            get
            {
                return (Brush)this.GetValue(InputProperty);
            }
            set
            {
                this.SetValue(InputProperty, value);
            }
        }

        public Color SrcColor
        {
            get
            {
                return (Color)this.GetValue(SrcColorProperty);
            }
            set
            {
                this.SetValue(SrcColorProperty, value);
            }
        }

        public Color TrgColor
        {
            get
            {
                return (Color)this.GetValue(TrgColorProperty);
            }
            set
            {
                this.SetValue(TrgColorProperty, value);
            }
        }

        public float Tolerance
        {
            get
            {
                return (float)this.GetValue(ToleranceProperty);
            }
            set
            {
                this.SetValue(ToleranceProperty, value);
            }
        }
    }
}
