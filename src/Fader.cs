using RoR2;
using RetroactiveMacro;
using SSM24.FadeEmptyChests;
using System.Collections.Generic;
using UnityEngine;

namespace RetroactiveFade
{
    // Attaches to a faded chest or shop terminal and clears the fade while it can be reopened.
    public class Fader : MonoBehaviour
    {
        const float FullAlpha = 1f;

        internal FadeObject fade;

        private PurchaseInteraction purchase;
        private bool isTerminal;

        // weight is where the fade is at: 1 = faded, 0 = unfaded. target is where it is going.
        float weight = 1f;
        float target = 1f;

        // True once this fader has taken over driving the FadeObject.
        private bool owned;
        // True while the FadeObject is unhooked from scene camera pre-render.
        private bool detached;

        private static readonly List<Fader> instances = new List<Fader>();

        // Re-evaluates which state every live fade should be in.
        public static void RefreshAll()
        {
            foreach (var fader in instances)
            {
                fader.Refresh();
            }
        }

        void Awake()
        {
            // Disabled until Bind or Refresh has something to animate, so Update costs nothing
            // while a fade is settled.
            enabled = false;

            isTerminal = TryGetComponent<ShopTerminalBehavior>(out _);
            // A terminal carries its own PurchaseInteraction; for a chest the fade sits on the
            // model, so the owning interaction is found through its ModelLocator and may be null.
            purchase = isTerminal ? GetComponent<PurchaseInteraction>() : FindOwner(transform);

            if (isTerminal)
            {
                // A terminal's state can change without any inventory change, so availability
                // changes also re-evaluate it.
                purchase.onSetAvailable.AddListener(Refresh);
                purchase.onSetUnavailable.AddListener(Refresh);
            }

            instances.Add(this);
        }

        void OnDestroy() => instances.Remove(this);

        // Takes on a chest's FadeObject. Runs after FadeObject.Start.
        public void Bind(FadeObject fadeObject)
        {
            fade = fadeObject;
            owned = false;
            detached = false;

            // Starts at the end state with no animation: an object that can already be reopened
            // shows unfaded at once.
            target = ShouldUnfade() ? 0f : FullAlpha;
            weight = target;

            enabled = target == 0f;
        }

        // Moves the fade toward faded or unfaded, wherever it stands. A changing fade picks up
        // from its current level rather than snapping back.
        public void Refresh()
        {
            if (!fade)
            {
                return;
            }

            var newTarget = ShouldUnfade() ? 0f : FullAlpha;

            // Same target means either already there or already moving there, so Update is left as
            // it is.
            if (newTarget == target)
            {
                return;
            }

            target = newTarget;
            // Setting the target only; Update moves weight from wherever it currently stands.
            enabled = true;
        }

        bool ShouldUnfade()
        {
            if (!purchase)
            {
                return false;
            }

            if (isTerminal)
            {
                return RetroactiveFadePlugin.hasCard
                    && FadeEmptyChests.ShouldApplyToMultishops.Value
                    && purchase.available;
            }

            return RetroactiveFadePlugin.hasSaleStar
                && purchase.costType == SaleStarCost.SaleStar;
        }

        void Update()
        {
            if (!fade)
            {
                enabled = false;
                return;
            }

            if (!owned)
            {
                // With no recorded colors the FadeObject has nothing to drive yet; unfading is
                // held as fully faded until colors appear.
                if (fade.originalColors.Count == 0)
                {
                    if (target == FullAlpha)
                    {
                        weight = FullAlpha;
                        enabled = false;
                        return;
                    }

                    SetFade(fade.TargetFade, fade.TargetBrightness);
                    return;
                }

                // Stops the FadeObject's own lerp so it and this fader do not both write
                // currentFade.
                fade.StopAllCoroutines();

                // Picks up a fade still in progress. With TargetFade 0.2 and currentFade 0.6,
                // InverseLerp gives weight 0.5.
                if (weight == FullAlpha && !fade.lerpFinished)
                {
                    weight = Mathf.InverseLerp(FullAlpha, fade.TargetFade, fade.currentFade);
                }

                owned = true;
            }

            // The full 1-to-0 sweep takes FadeOutTime seconds, the same as the companion mod's own
            // fade.
            var speed = Time.deltaTime / FadeEmptyChests.FadeOutTime.Value;
            weight = Mathf.MoveTowards(weight, target, speed);

            // Hook pre-render back in once it starts fading again.
            if (detached && weight > 0f)
            {
                SceneCamera.onSceneCameraPreRender += fade.OnSceneCameraPreRender;
                detached = false;
            }

            // Smoothstep eases the linear weight.
            SetFade(Mathf.SmoothStep(FullAlpha, fade.TargetFade, weight),
                    Mathf.SmoothStep(FullAlpha, fade.TargetBrightness, weight));

            // Nothing below runs until the target is reached, so detaching and lerpFinished are
            // set only once per change.
            if (weight != target)
            {
                return;
            }

            if (weight == 0f && !detached)
            {
                // Apply the unfaded state once, then unhook pre-render so it is not faded again.
                fade.OnSceneCameraPreRender(null);
                SceneCamera.onSceneCameraPreRender -= fade.OnSceneCameraPreRender;
                detached = true;
            }
            else if (weight == FullAlpha)
            {
                // Marks the fade complete at faded so the FadeObject treats it as settled again.
                fade.lerpFinished = true;
            }

            enabled = false;
        }

        void SetFade(float alpha, float brightness)
        {
            fade.currentFade = alpha;
            fade.currentBrightness = brightness;
            // Cleared on every write so the FadeObject keeps applying the new values on
            // pre-render.
            fade.lerpFinished = false;
        }

        // Finds the PurchaseInteraction whose model is this transform.
        static PurchaseInteraction FindOwner(Transform model)
        {
            foreach (var interaction in InstanceTracker.GetInstancesList<PurchaseInteraction>())
            {
                if (interaction.TryGetComponent<ModelLocator>(out var locator)
                    && locator.modelTransform == model)
                {
                    return interaction;
                }
            }

            return null;
        }
    }
}
