using RoR2;
using RoR2.UI;
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ShadowTheHedgehog.Components
{
    // Railgunner's PointViewer and SniperTargetViewer hung on the HUD that
    // follows a body, showing markers built from an orange-tinted template.
    public static class ShadowWeakPointViewer
    {
        // Railgunner's sniper target marker material
        const string markerMaterialPath = "Prefabs/UI/HudOverlays/matRailgunnerSniperTargetVisualizer";
        // What the markers are tinted to
        static readonly Color orange = new Color(1f, 0.60f, 0.15f);

        // ----- the marker template (shared, same for every viewer) -----

        static GameObject markerTemplate;

        // Hangs a viewer under the main container of the HUD that follows the body.
        public static GameObject Create(CharacterBody body)
        {
            // find the HUD that follows this body to hang the viewer on
            if (!body) return null;
            HUD hud = null;
            // Only a HUD that is currently following this body counts; with none, for example on a
            // body nobody is watching, no viewer is made.
            foreach (var candidate in HUD.readOnlyInstanceList)
            {
                if (candidate && candidate.targetBodyObject == body.gameObject)
                {
                    hud = candidate;
                    break;
                }
            }
            if (!hud || !hud.mainContainer)
            {
                Log.Warning("[Shadow] sniper weak points: player HUD not found");
                return null;
            }

            var viewer = new GameObject("ShadowWeakPointViewer", typeof(RectTransform));
            var rect = (RectTransform)viewer.transform;
            rect.SetParent(hud.mainContainer.transform, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            // Placing it first draws it beneath its siblings.
            rect.SetAsFirstSibling();    // below the crosshair and Shadow's own indicators
            viewer.layer = hud.mainContainer.layer;

            viewer.AddComponent<Canvas>();  // overrideSorting left off: the parent's canvas sorts it
            viewer.AddComponent<PointViewer>();
            var sniperViewer = viewer.AddComponent<SniperTargetViewer>();
            sniperViewer.visualizerPrefab = MarkerTemplate();
            // The template's children are moved to the HUD's layer so the marker clones render
            // with the HUD camera.
            foreach (var child in sniperViewer.visualizerPrefab.GetComponentsInChildren<Transform>(true))
                child.gameObject.layer = viewer.layer;

            return viewer;
        }

        // One marker: a square image filling its height, with Railgunner's
        // look, or a gold ring if that material can't be used.
        static GameObject MarkerTemplate()
        {
            // One template is built per process and shared by every viewer.
            if (markerTemplate) return markerTemplate;

            // Inactive, kept-alive parent for the template; SniperTargetViewer
            // instantiates clones of it.
            var templates = new GameObject("ShadowWeakPointTemplates");
            // The parent is kept inactive so the template itself never shows or runs;
            // DontDestroyOnLoad keeps it across scene loads.
            templates.SetActive(false);
            Object.DontDestroyOnLoad(templates);

            markerTemplate = new GameObject("ShadowWeakPointMarker", typeof(RectTransform));
            markerTemplate.transform.SetParent(templates.transform, false);
            var markerRect = (RectTransform)markerTemplate.transform;
            markerRect.anchorMin = markerRect.anchorMax = new Vector2(0.5f, 0.5f);
            markerRect.pivot = new Vector2(0.5f, 0.5f);
            markerTemplate.AddComponent<CanvasGroup>().blocksRaycasts = false;

            var mark = new GameObject("Mark", typeof(RectTransform));
            mark.transform.SetParent(markerTemplate.transform, false);
            var rect = (RectTransform)mark.transform;
            rect.anchorMin = new Vector2(0.5f, 0f);
            rect.anchorMax = new Vector2(0.5f, 1f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = Vector2.zero;
            var fitter = mark.AddComponent<AspectRatioFitter>();
            fitter.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
            // The mark takes the marker's full height and a width equal to it, so it stays square
            // at any marker size.
            fitter.aspectRatio = 1f;

            var image = mark.AddComponent<RawImage>();
            image.raycastTarget = false;
            if (!UseRailgunnerLook(image)) image.texture = RingTexture();
            return markerTemplate;
        }

        // Railgunner's marker material, copied and tinted orange; returns
        // whether it could be used.
        static bool UseRailgunnerLook(RawImage image)
        {
            var source = LegacyResourcesAPI.Load<Material>(markerMaterialPath);
            if (!source || !source.mainTexture)
            {
                Log.Info("[Shadow] sniper weak points: Railgunner marker material not usable, using the gold ring");
                return false;
            }
            var tinted = new Material(source);
            string tintedProperties = "";
            // Only the colour properties the shader actually has are tinted, and each one keeps
            // its own alpha.
            foreach (var property in new[] { "_TintColor", "_Color", "_MainColor" })
            {
                if (!tinted.HasProperty(property)) continue;
                var color = tinted.GetColor(property);
                tinted.SetColor(property, new Color(orange.r, orange.g, orange.b, color.a));
                tintedProperties += property + " ";
            }
            image.texture = tinted.mainTexture;
            image.material = tinted;
            image.color = orange;
            Log.Info("[Shadow] sniper weak points: using Railgunner marker (shader " + tinted.shader.name
                     + ", tinted " + tintedProperties + ", remap "
                     + (tinted.HasProperty("_RemapTex") ? "yes" : "no") + ")");
            return true;
        }

        // Procedural gold ring — fallback if the stock marker can't be loaded
        static Texture2D RingTexture()
        {
            const int size = 64;
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp
            };
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float u = (x + 0.5f) / size * 2f - 1f, v = (y + 0.5f) / size * 2f - 1f;
                    float radius = Mathf.Sqrt(u * u + v * v);
                    // Alpha peaks at radius 0.82, in units where 1 is the texture edge, and fades
                    // to zero 0.10 on either side of it.
                    float ring = Mathf.Clamp01(1f - Mathf.Abs(radius - 0.82f) / 0.10f);
                    // small center dot
                    float dot = Mathf.Clamp01(1f - radius / 0.14f);
                    float alpha = Mathf.Max(ring, dot);
                    texture.SetPixel(x, y, new Color(1f, 0.78f, 0.25f, alpha));
                }
            }
            texture.Apply();
            return texture;
        }
    }

}
