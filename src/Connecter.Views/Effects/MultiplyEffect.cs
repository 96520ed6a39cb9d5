/*
 * Wraps a pixel shader loaded from a pack URI in the Connecter.Views assembly. It exposes one
 * sampler input and one color constant, which defaults to white. One shader object is created in
 * the static constructor and shared by every instance. Each constructor then pushes the current
 * property values into it.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Connecter.Effects
{
    public class MultiplyEffect : ShaderEffect
    {
        private static PixelShader mPixelShader;

        public static readonly DependencyProperty InputProperty;
        public static readonly DependencyProperty MultiplyColorProperty;

        public Brush Input
        {
            get { return ((Brush)(this.GetValue(InputProperty))); }
            set { SetValue(InputProperty, value); }
        }

        public Color MultiplyColor
        {
            get { return ((Color)this.GetValue(MultiplyColorProperty)); }
            set { this.SetValue(MultiplyColorProperty, value); }
        }

        static MultiplyEffect()
        {
            // Input is bound to sampler register 0; with the usual ShaderEffect behaviour, leaving
            // it unset feeds in the visual the effect is applied to.
            MultiplyEffect.InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(MultiplyEffect), 0);

            // PixelShaderConstantCallback(0) copies the color into constant register 0 each time
            // it changes.
            MultiplyEffect.MultiplyColorProperty = DependencyProperty.Register("MultiplyColor", typeof(Color), typeof(MultiplyEffect), new UIPropertyMetadata(Colors.White, PixelShaderConstantCallback(0)));

            mPixelShader = new PixelShader();
            mPixelShader.UriSource = new Uri("pack://application:,,,/Connecter.Views;component/Effects/MultiplyEffect.ps");
        }
        
        public MultiplyEffect()
        {
            this.PixelShader = mPixelShader;

            // These calls send the starting values, including the white default, to the shader
            // before any property change happens.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(MultiplyColorProperty);
        }
    }
}
