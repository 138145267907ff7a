/*
 * Adds a post-processing effect, run after the stack, that lays a texture over the image at an
 * opacity from 0 to 1. The renderer passes both settings to the hidden shader on every render.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
[PostProcess(typeof(OverlayRenderer), PostProcessEvent.AfterStack, "Hidden/Custom/Overlay")]
public sealed class Overlay : PostProcessEffectSettings
{
    public TextureParameter texture             = new TextureParameter();
    [Range(0f, 1f), Tooltip("Overlay opacity.")]
    public FloatParameter opacity               = new FloatParameter();
}

public sealed class OverlayRenderer : PostProcessEffectRenderer<Overlay>
{
    public override void Render(PostProcessRenderContext context)
    {
        var sheet = context.propertySheets.Get(Shader.Find("Hidden/Custom/Overlay"));

        sheet.properties.SetTexture("_Overlay", settings.texture);
        sheet.properties.SetFloat("_Opacity", settings.opacity);

        // Shader pass 0 draws the source into the destination using one full-screen triangle.
        RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
    }
}
