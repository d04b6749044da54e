/*
 * Renders a ParticleSystem and/or a legacy Animation frame by frame through the attached camera,
 * saving each frame as a numbered PNG in a folder. Render resets the frame counters, seeds the
 * particle systems, creates the folder and puts the effects at their start. Each later RenderAsync
 * call then advances time by 1/frameRate, simulates the effects to that time, and renders and
 * saves one frame until renderTime reaches duration. The counters are static, so all instances
 * share them.
 */
using System;
using System.IO;
using UnityEngine;

// Give this script to the camera that will be rendering out the particles/animation
[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class EffectSpriteSheetRenderer : MonoBehaviour
{
    public static float renderTime;
    public static int renderFrame = 0;
    public static bool isRendering;
    public string rootPath = "C:\\";
    public string spriteSheetName = "SpriteSheet";
    /// <summary>
    /// A value of -1 means a new random seed on every Render.
    /// </summary>
    public int seed = -1;
    public int frameRate = 60;
    public float duration = 1.0f;
    public int width = 256;
    public int height = 256;
    [InspectorButton("Render")] public bool render;

    public ParticleSystem particles;
    public Animation anim;
    protected Camera _camera;
    protected string _exportPath;

    protected MaterialColorAnimatorHelper[] _materialColorAnimatorHelpers;

    private void Awake()
    {
        _camera = GetComponent<Camera>();
    }

    private void InitializeEffects()
    {
        if (particles != null)
        {
            particles.gameObject.SetActive(true);
            // Restarts the system and its children and advances it a tiny step, so it starts from
            // its first state.
            particles.Simulate(0.005f, true);
        }

        if (anim != null)
        {
            anim.gameObject.SetActive(true);
            foreach (AnimationState state in anim)
            {
                state.normalizedTime = 0.0f;
                state.enabled = true;
                state.weight = 1f;
                // Samples the default clip at time 0, so the animated objects start in their
                // initial pose.
                anim.clip.SampleAnimation(anim.gameObject, 0f);
                state.enabled = false;
            }

            // Cached so UpdateEffects can drive these helpers manually on each frame.
            _materialColorAnimatorHelpers = anim.GetComponentsInChildren<MaterialColorAnimatorHelper>();
        }
    }

    [ContextMenu("Reset")]
    protected void ResetRender()
    {
        renderFrame = 0;
        renderTime = 0.0f;
    }

    [ContextMenu("Advance Frame")]
    protected void AdvanceRenderFrame()
    {
        renderFrame++;
        // Time moves in fixed steps. At 60 fps each frame adds 1/60 s, so a duration of 1 gives
        // about 60 frames.
        renderTime += 1.0f / frameRate;
    }

    [ContextMenu("Advance Frame (with effects)")]
    protected void AdvanceFrameAndUpdateEffects()
    {
        AdvanceRenderFrame();
        UpdateEffects(renderTime);
    }

    public void Render()
    {
        if (isRendering)
        {
            return;
        }

        ResetRender();

        // Applies the same seed to the root system and every child, so a fixed seed reproduces the
        // same particles.
        uint newSeed = seed == -1 ? (uint) UnityEngine.Random.Range(1f, uint.MaxValue) : (uint) seed;
        if (particles != null)
        {
            particles.randomSeed = newSeed;
            foreach (var child in particles.GetComponentsInChildren<ParticleSystem>())
            {
                child.randomSeed = newSeed;
            }
        }

        _exportPath = $"{rootPath}\\{spriteSheetName}_Sprites";
        Directory.CreateDirectory(_exportPath);

        InitializeEffects();
    }

    protected void RenderAsync()
    {
        // Renders one frame per call and does nothing once renderTime reaches duration.
        if (renderTime < duration)
        {
            UpdateEffects(renderTime);

            RenderFrame(renderFrame);

            AdvanceRenderFrame();
        }
    }

    protected void UpdateEffects(float t)
    {
        if (particles != null)
        {
            // Restarts and simulates from zero up to t each time, so every frame follows from the
            // seed rather than from the previous frame.
            particles.Simulate(t, true, true);
        }

        if (anim != null)
        {
            foreach (AnimationState state in anim)
            {
                // The state's normalizedTime is the fraction of duration, for example t 0.5 with
                // duration 1 gives 0.5. The clip itself is sampled at absolute time t.
                state.normalizedTime = t / duration;
                state.enabled = true;
                state.weight = 1f;
                anim.clip.SampleAnimation(anim.gameObject, t);
                state.enabled = false;
            }

            if (_materialColorAnimatorHelpers != null)
            {
                foreach (MaterialColorAnimatorHelper helper in _materialColorAnimatorHelpers)
                {
                    helper.UpdateManaged();
                }
            }
        }
    }

    public void RenderFrame(int frame)
    {
        if (!_camera)
        {
            return;
        }

        // A fresh texture with a 32-bit depth buffer is made for each frame and destroyed after
        // its pixels are read.
        var renderTexture = new RenderTexture(width, height, 32);
        renderTexture.Create();
        _camera.targetTexture = renderTexture;

        _camera.Render();

        // ReadPixels copies from RenderTexture.active, so the active texture must be set before
        // reading.
        RenderTexture.active = renderTexture;
        var spriteFrame = new Texture2D(width, height, TextureFormat.ARGB32, false);
        spriteFrame.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);

        // Detaches the texture from the camera and from active before releasing it.
        _camera.targetTexture = null;
        RenderTexture.active = null;
        renderTexture.Release();
        DestroyImmediate(renderTexture);

        byte[] bytes = spriteFrame.EncodeToPNG();
        DestroyImmediate(spriteFrame);
        // D3 zero-pads the frame number, so frame 7 is written as Sprite007.png.
        string exportedFrameName = $"{_exportPath}\\{spriteSheetName}_Sprite{frame.ToString("D3")}.png";
        File.WriteAllBytes(exportedFrameName, bytes);
    }
}
