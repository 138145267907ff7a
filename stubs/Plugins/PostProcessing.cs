// Stand-in for Unity's post-processing stack (UnityEngine.Rendering.PostProcessing): effect
// settings with their parameters, the renderer base, the render context, property sheets and
// BlitFullscreenTriangle, which records what was set and blitted instead of drawing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class CommandBuffer
    {
        /// <summary>What was blitted: source, destination, the sheet and its pass.</summary>
        public readonly List<(object source, object destination, PostProcessing.PropertySheet sheet, int pass)> blits = new List<(object, object, PostProcessing.PropertySheet, int)>();
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public enum PostProcessEvent { BeforeTransparent, BeforeStack, AfterStack }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PostProcessAttribute : Attribute
    {
        public readonly Type renderer;
        public readonly PostProcessEvent eventType;
        public readonly string menuItem;
        public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem)
        {
            this.renderer = renderer; this.eventType = eventType; this.menuItem = menuItem;
        }
    }

    public abstract class ParameterOverride<T>
    {
        public T value;
        public static implicit operator T(ParameterOverride<T> prop) { return prop.value; }
    }

    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { }
    [Serializable] public sealed class TextureParameter : ParameterOverride<Texture> { }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
    }

    public abstract class PostProcessEffectRenderer<T> where T : PostProcessEffectSettings
    {
        public T settings { get; internal set; }
        public abstract void Render(PostProcessRenderContext context);
        public void SetSettings(T effectSettings) { settings = effectSettings; }
    }

    public sealed class MaterialPropertyBlock
    {
        public readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetTexture(string name, Texture value) { values[name] = value; }
    }

    public sealed class PropertySheet
    {
        /// <summary>
        /// The sheet here holds no material, while the real PropertySheet wraps a material built
        /// from this shader for drawing.
        /// </summary>
        public Shader shader { get; internal set; }
        public MaterialPropertyBlock properties { get; } = new MaterialPropertyBlock();
    }

    public sealed class PropertySheetFactory
    {
        readonly Dictionary<Shader, PropertySheet> m_Sheets = new Dictionary<Shader, PropertySheet>();
        public PropertySheet Get(Shader shader)
        {
            if (!m_Sheets.TryGetValue(shader, out PropertySheet sheet)) m_Sheets[shader] = sheet = new PropertySheet { shader = shader };
            return sheet;
        }
    }

    public sealed class PostProcessRenderContext
    {
        public CommandBuffer command = new CommandBuffer();
        public object source, destination;
        public PropertySheetFactory propertySheets = new PropertySheetFactory();
    }

    public static class RuntimeUtilities
    {
        public static void BlitFullscreenTriangle(CommandBuffer cmd, object source, object destination, PropertySheet propertySheet, int pass)
        {
            // Only appends the call to cmd.blits; the real post-processing stack sets the
            // destination as render target and draws a fullscreen triangle with the sheet's
            // material and pass.
            cmd.blits.Add((source, destination, propertySheet, pass));
        }
    }
}
