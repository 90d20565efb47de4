using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace ConfigurationManager.ViewExtensions
{
    /// <summary>
    /// Shader effect used to produce a greyscale icon for an invalid CADverter.
    /// </summary>
	class GreyscaleEffect : ShaderEffect
    {
        #region Local Data

        /// <summary>
        /// The pixel shader for the greyscale effect.
        /// </summary>
        private static PixelShader _pixelShader = new PixelShader
            {
                UriSource = new Uri("pack://application:,,,/ConfigurationManager;component/Shaders/GreyscaleEffect.ps") 
            };

        /// <summary>
        /// Properties used to control the shader effect.
        /// </summary>
        public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(GreyscaleEffect), 0);

        #endregion

        #region Constructor

        /// <summary>
        /// Construct the shader effect.
        /// </summary>
        public GreyscaleEffect()
        {
            // One PixelShader, loaded once from the pack URI, is shared by every instance of the
            // effect.
            PixelShader = _pixelShader;
            // Pushes the current Input value to sampler register 0 so the shader has its input
            // before the first render.
            UpdateShaderValue(InputProperty);
        }

        #endregion

        public Brush Input
        {
            get { return GetValue(InputProperty) as Brush; }
            set { SetValue(InputProperty, value); }
        }
    }
}
