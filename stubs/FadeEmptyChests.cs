// Working replacement for the FadeEmptyChests mod: its two settings and FadeObject, which fades an emptied chest's renderers.
using System.Collections;
using System.Collections.Generic;
using BepInEx.Configuration;
using RoR2;
using UnityEngine;

namespace SSM24.FadeEmptyChests
{
    public static class FadeEmptyChests
    {
        public static ConfigEntry<bool> ShouldApplyToMultishops = new(true);
        public static ConfigEntry<float> FadeOutTime = new(1f);
    }

    public class FadeObject : MonoBehaviour
    {
        public Renderer[] renderers;
        public List<Color> originalColors = new();
        public float TargetFade = 0.25f, TargetBrightness = 0.5f;
        public float currentFade = 1f, currentBrightness = 1f;
        public bool lerpFinished;
        void Start()
        {
            foreach (var renderer in renderers)
            {
                originalColors.Add(renderer.material.color);
            }
            SceneCamera.onSceneCameraPreRender += OnSceneCameraPreRender;
            StartCoroutine(FadeOut());
        }
        IEnumerator FadeOut()
        {
            var duration = FadeEmptyChests.FadeOutTime.Value;
            for (float time = 0f; time < duration; time += Time.deltaTime)
            {
                currentFade = 1f + (TargetFade - 1f) * time / duration;
                currentBrightness = 1f + (TargetBrightness - 1f) * time / duration;
                yield return null;
            }
            currentFade = TargetFade;
            currentBrightness = TargetBrightness;
            lerpFinished = true;
        }
        public void OnSceneCameraPreRender(SceneCamera camera)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                var c = originalColors[i];
                renderers[i].material.color =
                    new Color(c.r * currentBrightness, c.g * currentBrightness, c.b * currentBrightness, c.a * currentFade);
            }
        }
        void OnDestroy() => SceneCamera.onSceneCameraPreRender -= OnSceneCameraPreRender;
    }
}
