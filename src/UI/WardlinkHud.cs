/*
 * Draws the Wardlink overlay with Unity IMGUI: a fading ping toast, a stowed-state badge with a
 * breach banner, a corner picture-in-picture monitor, and a large handheld slate with side panels
 * and channel tabs. Each public entry point reads the camera rig and telemetry snapshot it is
 * given and paints with flat rectangles and labels. Every fill goes through one shared tinted
 * white pixel, and text goes through a few shared monospace styles. EnsureAssets builds these
 * textures and styles on first use. Callers must invoke the entry points from inside OnGUI,
 * because GUI.skin and the drawing calls only work there.
 */
using StonewardsWardlink.CameraSys;
using StonewardsWardlink.Net;
using StonewardsWardlink.Telemetry;
using UnityEngine;

namespace StonewardsWardlink.UI;

/// <summary> Stonewards Cameras · military sigint terminal HUD. Wall telemetry,
/// squad vitals, oscilloscope graph, deployment PIP, and SCANNING FEED tracking reticles over the Scry feed.</summary>
public static class WardlinkHud
{
    // Dark terminal palette.
    static readonly Color ColBgDeep     = new(0.020f, 0.035f, 0.055f, 0.92f);
    static readonly Color ColBgPanel    = new(0.035f, 0.060f, 0.090f, 0.88f);
    static readonly Color ColBezel      = new(0.080f, 0.110f, 0.150f, 0.96f);
    static readonly Color ColBrass      = new(0.840f, 0.660f, 0.280f, 0.92f);
    static readonly Color ColCyan       = new(0.320f, 0.900f, 1f, 0.94f);
    static readonly Color ColCyanDim    = new(0.220f, 0.580f, 0.680f, 0.55f);
    static readonly Color ColHeal       = new(0.240f, 1f, 0.620f, 0.96f);
    static readonly Color ColDrain      = new(1f, 0.280f, 0.320f, 0.94f);
    static readonly Color ColWarn       = new(1f, 0.720f, 0.180f, 0.96f);

    /// <summary>
    /// One-pixel white texture. Every solid fill tints it through GUI.color, so one texture serves
    /// all colours.
    /// </summary>
    static Texture2D? _px;
    /// <summary>
    /// 4×4 tile whose top row is a faint dark tint and whose other rows are transparent. It is
    /// tiled over the feeds to draw scanlines.
    /// </summary>
    static Texture2D? _scanTex;

    /// <summary>
    /// Label styles that are built once. They are created together, so a non-null _monoSmall means
    /// all six exist.
    /// </summary>
    static GUIStyle _monoTiny = null!;
    static GUIStyle _monoSmall = null!;
    static GUIStyle _monoSmallLeft = null!;
    static GUIStyle _monoSmallRight = null!;
    static GUIStyle _monoTitle = null!;
    static GUIStyle _monoAlert = null!;

    /// <summary>
    /// Builds the shared textures and styles lazily and is safe to call every frame. The Unity null
    /// checks also rebuild a texture if something destroyed it. HideAndDontSave keeps these objects
    /// out of the scene, so a scene load does not destroy them.
    /// </summary>
    static void EnsureAssets()
    {
        if (_px == null)
        {
            _px = new Texture2D(1, 1, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            _px.SetPixel(0, 0, Color.white);
            _px.Apply();
        }

        if (_scanTex == null)
        {
            // Point filtering keeps each scanline one hard pixel, and Repeat wrapping lets one
            // tile cover a feed of any height.
            _scanTex = new Texture2D(4, 4, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Repeat,
                hideFlags = HideFlags.HideAndDontSave,
            };
            for (var scanY = 0; scanY < 4; scanY++)
            {
                var scanCol = scanY == 0 ? new Color(0f, 0.030f, 0.050f, 0.14f) : Color.clear;
                for (var scanX = 0; scanX < 4; scanX++) _scanTex.SetPixel(scanX, scanY, scanCol);
            }
            _scanTex.Apply();
        }

        // GUI.skin is only valid inside OnGUI, so this branch has to run during a GUI pass.
        if (_monoSmall == null)
        {
            var f = Font.CreateDynamicFontFromOSFont(new[] { "Consolas", "Cascadia Mono", "Courier New", "Lucida Console" }, 13);
            // If no listed OS font is found, the styles keep a null font, and GUIStyle then falls
            // back to the current skin's default font.
            if (f != null) f.hideFlags = HideFlags.HideAndDontSave;
            _monoTiny = new GUIStyle(GUI.skin.label)
            {
                font = f, fontSize = 11, fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleCenter, wordWrap = false,
            };
            _monoTiny.normal.textColor = ColCyan;
            // The other styles clone _monoTiny and change only size or alignment, so they share
            // its bold, unwrapped, monospace look.
            _monoSmall = new GUIStyle(_monoTiny) { fontSize = 12 };
            _monoSmallLeft = new GUIStyle(_monoSmall) { alignment = TextAnchor.MiddleLeft };
            _monoSmallRight = new GUIStyle(_monoSmall) { alignment = TextAnchor.MiddleRight };
            _monoTitle = new GUIStyle(_monoTiny) { fontSize = 15, alignment = TextAnchor.MiddleLeft };
            _monoAlert = new GUIStyle(_monoTiny) { fontSize = 14, alignment = TextAnchor.MiddleCenter };
        }
    }

    /// <summary>
    /// Tints the white pixel by setting GUI.color, then restores the previous colour so the tint
    /// does not leak into later IMGUI calls.
    /// </summary>
    static void RectFill(float x, float y, float w, float h, Color c)
    {
        var prev = GUI.color;
        GUI.color = c;
        GUI.DrawTexture(new Rect(x, y, w, h), _px!);
        GUI.color = prev;
    }

    /// <summary>
    /// Draws four strips of thickness t inside the rectangle's edges. The corners overlap, which is
    /// harmless with opaque colours.
    /// </summary>
    static void RectBorder(float x, float y, float w, float h, float t, Color c)
    {
        RectFill(x, y, w, t, c);
        RectFill(x, y + h - t, w, t, c);
        RectFill(x, y, t, h, c);
        RectFill(x + w - t, y, t, h, c);
    }

    /// <summary>
    /// Draws an L of arm length len at each of the four corners, eight strips in all, leaving the
    /// middle of every edge open.
    /// </summary>
    static void CornerBrackets(float x, float y, float w, float h, float len, float t, Color c)
    {
        RectFill(x, y, len, t, c); RectFill(x, y, t, len, c);
        RectFill(x + w - len, y, len, t, c); RectFill(x + w - t, y, t, len, c);
        RectFill(x, y + h - t, len, t, c); RectFill(x, y + h - len, t, len, c);
        RectFill(x + w - len, y + h - t, len, t, c); RectFill(x + w - t, y + h - len, t, len, c);
    }

    /// <summary>
    /// The styles are shared, so the text colour is written into the style on every call. Every
    /// label in this class goes through here, so one call's colour never carries over to the next.
    /// </summary>
    static void Label(Rect r, string txt, GUIStyle style, Color col)
    {
        style.normal.textColor = col;
        GUI.Label(r, txt, style);
    }

    /// <summary>
    /// Shows the last incoming ping message centred near the top while its timer runs. It draws
    /// nothing once the timer reaches zero or the text is empty.
    /// </summary>
    public static void DrawIncomingPingToast()
    {
        if (WardlinkPingSync.IncomingToastTimer <= 0f || string.IsNullOrEmpty(WardlinkPingSync.LastIncomingToast)) return;
        EnsureAssets();
        // Stays fully opaque until the timer falls below about 0.71 s, then fades linearly. For
        // example, a timer of 0.35 gives an alpha of 0.49.
        var alpha = Mathf.Clamp01(WardlinkPingSync.IncomingToastTimer * 1.4f);
        const float toastW = 440f, toastH = 28f;
        var toastX = (Screen.width - toastW) * 0.5f;
        const float toastY = 94f;
        RectFill(toastX, toastY, toastW, toastH, new Color(0.02f, 0.05f, 0.08f, 0.84f * alpha));
        CornerBrackets(toastX, toastY, toastW, toastH, 7f, 2f, new Color(ColCyan.r, ColCyan.g, ColCyan.b, alpha));
        Label(new Rect(toastX + 8f, toastY + 2f, toastW - 16f, toastH - 4f), WardlinkPingSync.LastIncomingToast, _monoSmall,
            new Color(0.55f, 0.98f, 1f, alpha));
    }

    // ============================================================
    // MINI TACTICAL BADGE
    // ============================================================
    public static void DrawStowedSignalBadge(WardlinkTelemetry tel, float depthMeters, string toggleKeyName, float lockAnim01)
    {
        EnsureAssets();
        var sw = Screen.width;
        var sh = Screen.height;
        // Flips about every 0.18 s, so breach colours alternate between drain red and warning
        // amber roughly 2.75 times a second.
        var blinkFast = (int)(Time.unscaledTime * 5.5f) % 2 == 0;

        // The breach banner sits at y 52–84, just above the ping toast at y 94, so both can show
        // at once.
        if (tel.WallBreachAlertTimer > 0f)
        {
            const float alertW = 490f, alertH = 32f;
            var alertX = (sw - alertW) * 0.5f;
            const float alertY = 52f;
            var blinkColor = blinkFast ? ColDrain : ColWarn;
            RectFill(alertX, alertY, alertW, alertH, new Color(0.10f, 0.020f, 0.030f, 0.90f));
            RectBorder(alertX, alertY, alertW, alertH, 1.5f, blinkColor);
            Label(new Rect(alertX, alertY + 3f, alertW, alertH - 6f),
                $"▲ WARDLINK // WALL BREACHED — [{toggleKeyName}] LIVE FEED", _monoAlert, blinkColor);
        }

        const float bx = 22f;
        // The badge is anchored to the bottom-left corner, 22 px in from the left and 178 px up
        // from the bottom.
        var by = sh - 178f;
        const float bw = 258f, bh = 44f;
        var borderCol = tel.WallBreached ? (blinkFast ? ColDrain : ColWarn) : ColCyan;
        RectFill(bx, by, bw, bh, ColBgDeep);
        CornerBrackets(bx, by, bw, bh, 7f, 1.5f, borderCol);

        // Maps depth to one to four signal bars in steps of 4 m, always lighting at least one. For
        // example, 0 m gives 1 bar (clamped up), 5 m gives ceil(1.25) = 2, and 16 m or more gives
        // 4.
        var depthBars = Mathf.Clamp(Mathf.CeilToInt(Mathf.Clamp01(depthMeters / 16f) * 4f), 1, 4);
        for (var bar = 0; bar < 4; bar++)
        {
            // Bar heights are 4, 7, 10 and 13 px. Each bar grows upward from a shared baseline at
            // by + 18.
            var barH = 4f + (bar * 3f);
            var barCol = bar < depthBars ? borderCol : new Color(1f, 1f, 1f, 0.14f);
            RectFill(bx + 10f + (bar * 5f), by + 18f - barH, 3.5f, barH, barCol);
        }

        var statusText = tel.WallBreached ? $"WARDLINK // BREACH [{toggleKeyName}]" : $"WARDLINK · -{Mathf.RoundToInt(depthMeters)}m [{toggleKeyName}]";
        Label(new Rect(bx + 34f, by + 4f, bw - 40f, 16f), statusText, _monoSmallLeft, borderCol);

        var wbX = bx + 10f;
        var wbY = by + 27f;
        const float wbW = 112f, wbH = 8f;
        RectFill(wbX, wbY, wbW, wbH, new Color(1f, 1f, 1f, 0.10f));
        // Color.Lerp clamps its factor, so a full wall is cyan, an empty one is amber, and partial
        // health blends between them.
        var wallTint = tel.WallBreached ? ColDrain : Color.Lerp(ColWarn, ColCyan, tel.WallRatio);
        RectFill(wbX, wbY, wbW * tel.WallRatio, wbH, wallTint);

        var healTxt = $"+{Mathf.RoundToInt(tel.HealFluxPerSec)} / -{Mathf.RoundToInt(tel.DrainFluxPerSec)}";
        // Green only when healing is at least equal to damage and above 1 HP/s. Otherwise red when
        // damage exceeds 4 HP/s, else dim cyan. For example, +3/-5 shows red, and +0.5/-0.5 shows
        // dim.
        var healCol = tel.HealFluxPerSec >= tel.DrainFluxPerSec && tel.HealFluxPerSec > 1f ? ColHeal
            : tel.DrainFluxPerSec > 4f ? ColDrain : ColCyanDim;
        Label(new Rect(wbX + wbW + 8f, by + 21f, bw - wbW - 22f, 18f),
            $"WL {Mathf.RoundToInt(tel.WallRatio * 100f)}% · {healTxt}", _monoTiny, healCol);
    }

    // ============================================================
    // DEPLOYMENT MONITOR (Right PIP border)
    // ============================================================
    public static void DrawPipMonitor(
        WardlinkCameraRig rig,
        WardlinkTelemetry tel,
        float widthScale,
        string toggleKeyName,
        string pipKeyName)
    {
        // Assets are prepared before the feed check, so a missing feed still leaves the styles
        // built.
        EnsureAssets();
        if (rig.FeedTexture == null) return;

        var sw = Screen.width;
        // Width follows the screen but is held to 280–520 px. For example, at 1920 px wide and a
        // scale of 0.2 it is 384 px, giving a 216 px tall 16:9 feed.
        var pipW = Mathf.Clamp(sw * widthScale, 280f, 520f);
        const float aspect = 0.5625f;
        var pipH = pipW * aspect;
        const float telemetryH = 44f;
        // The 24 px covers the 20 px header and the gaps around the feed. In the example above the
        // monitor is 216 + 44 + 24 = 284 px tall.
        var totalH = pipH + telemetryH + 24f;
        var pipX = sw - pipW - 22f;
        const float pipY = 108f;

        var blinkTrk = (int)(Time.unscaledTime * 6f) % 2 == 0;
        var borderCol = tel.WallBreached ? (blinkTrk ? ColDrain : ColWarn) : ColCyan;

        RectFill(pipX - 4f, pipY - 4f, pipW + 8f, totalH + 8f, ColBezel);
        RectBorder(pipX - 4f, pipY - 4f, pipW + 8f, totalH + 8f, 1.5f, borderCol);
        CornerBrackets(pipX - 6f, pipY - 6f, pipW + 12f, totalH + 12f, 10f, 2f, ColBrass);

        RectFill(pipX, pipY, pipW, 20f, ColBgDeep);
        // Shows the active channel's code and title, or NO SIGNAL when the rig has no channels.
        // Auto-director mode adds a prefix.
        var chLabel = rig.Channels.Count > 0 ? $"{rig.Channels[rig.ActiveChannelIndex].Code} · {rig.Channels[rig.ActiveChannelIndex].Title}" : "NO SIGNAL";
        if (rig.AutoDirector) chLabel = "◈ AUTO · " + chLabel;
        Label(new Rect(pipX + 6f, pipY + 1f, pipW * 0.68f, 18f), chLabel, _monoSmallLeft, borderCol);
        Label(new Rect(pipX + (pipW * 0.62f), pipY + 1f, (pipW * 0.38f) - 6f, 18f), $"[{pipKeyName}] FULL  [{toggleKeyName}] OFF", _monoSmallRight, ColCyanDim);

        var feedRect = new Rect(pipX, pipY + 21f, pipW, pipH);
        // Layer order matters: feed first, then markers, then scanlines, so the scanlines also
        // fall across the markers.
        GUI.DrawTexture(feedRect, rig.FeedTexture, ScaleMode.StretchToFill, false);
        DrawInFeedIffPips(rig.ScryCamera, feedRect, tel, compact: true);
        // Texture coordinates repeat the 4-px tile pipH / 4 times vertically, so one tile pixel
        // maps to one screen pixel and a dark line appears every fourth row.
        GUI.DrawTextureWithTexCoords(feedRect, _scanTex!, new Rect(0, 0, 1f, pipH / 4f));

        if (tel.WallBreached)
        {
            RectFill(pipX + 6f, pipY + 27f, 118f, 18f, new Color(0.18f, 0.02f, 0.03f, 0.88f));
            Label(new Rect(pipX + 6f, pipY + 27f, 118f, 18f), "▲ WALL BREACH", _monoTiny, blinkTrk ? ColDrain : ColWarn);
        }

        // The telemetry strip starts one pixel below the feed, which itself starts at pipY + 21.
        var tY = pipY + 22f + pipH;
        RectFill(pipX, tY, pipW, telemetryH, ColBgDeep);

        // The left 48% holds the wall and king bars, and the rest holds an unlabelled
        // oscilloscope.
        var halfW = pipW * 0.48f;
        DrawMiniMetricBar(pipX + 6f, tY + 6f, halfW - 10f, "WALL", tel.WallRatio, tel.WallBreached ? ColDrain : ColCyan, tel.WallRepairFlash01);
        DrawMiniMetricBar(pipX + 6f, tY + 24f, halfW - 10f, "KING", tel.KingRatio, tel.KingHitFlash01 > 0.1f ? ColWarn : ColBrass, 0f);

        DrawFluxOscilloscope(new Rect(pipX + halfW + 4f, tY + 5f, pipW - halfW - 10f, telemetryH - 10f), tel, showLabels: false);
    }

    // ============================================================
    // HANDHELD MONITOR SLATE (Scry Open)
    // ============================================================
    public static void DrawHandheldSlate(
        WardlinkCameraRig rig,
        WardlinkTelemetry tel,
        float depthMeters,
        float openProgress01,
        string toggleKeyName,
        string pipKeyName)
    {
        // Hidden until the slate is 72% open, so the opening animation plays before the screen
        // appears.
        if (openProgress01 < 0.72f || rig.FeedTexture == null) return;
        EnsureAssets();

        var sw = Screen.width;
        var sh = Screen.height;
        // Eases the slate up from 90 px below its rest position over the last 28% of opening. At
        // 0.72 the offset is 90 px, at 0.86 SmoothStep gives 0.5 and so 45 px, and at 1.0 it is 0.
        var settleYOffset = (1f - Mathf.SmoothStep(0f, 1f, (openProgress01 - 0.72f) / 0.28f)) * 90f;

        // For example, at 1920 px wide: 1305.6 clamps to 1280, the feed is 934.4 × 525.6, and the
        // side panel gets 1280 − 934.4 − 12 = 333.6 px.
        var slateW = Mathf.Clamp(sw * 0.68f, 760f, 1280f);
        var feedW = slateW * 0.73f;
        var feedH = feedW * 0.5625f;
        var panelW = slateW - feedW - 12f;
        const float headerH = 32f;
        const float footerH = 38f;
        var slateH = headerH + feedH + footerH + 16f;

        var slateX = (sw - slateW) * 0.5f;
        // Centred horizontally. Vertically it sits at 48% of the free space, slightly above
        // centre, plus the settle offset.
        var slateY = ((sh - slateH) * 0.48f) + settleYOffset;

        var blinkRec = (int)(Time.unscaledTime * 5.5f) % 2 == 0;
        var accent = tel.WallBreached ? (blinkRec ? ColDrain : ColWarn) : ColCyan;

        RectFill(slateX - 12f, slateY - 12f, slateW + 24f, slateH + 24f, ColBezel);
        RectBorder(slateX - 12f, slateY - 12f, slateW + 24f, slateH + 24f, 2f, ColBrass);
        CornerBrackets(slateX - 15f, slateY - 15f, slateW + 30f, slateH + 30f, 22f, 3f, ColBrass);
        RectBorder(slateX - 2f, slateY - 2f, slateW + 4f, slateH + 4f, 1f, new Color(accent.r, accent.g, accent.b, 0.55f));

        RectFill(slateX, slateY, slateW, headerH, ColBgDeep);
        var chCode = rig.Channels.Count > 0 ? rig.Channels[rig.ActiveChannelIndex].Code : "CH-00";
        var chTitle = rig.Channels.Count > 0 ? rig.Channels[rig.ActiveChannelIndex].Title : "NO LINK";
        var autoBadge = rig.AutoDirector ? "  [AUTO-CUT]" : string.Empty;
        Label(new Rect(slateX + 12f, slateY + 4f, slateW * 0.52f, 24f), $"◈ WARDLINK // {chCode} · {chTitle}{autoBadge}", _monoTitle, accent);

        var statStr = tel.IsNightWave
            ? $"W{tel.WaveNumber:00} · {tel.SurfaceEnemiesAlive} HOSTILES"
            : $"W{tel.WaveNumber:00} · CALM";
        // The zoom readout treats a 52° field of view as 1.0x. For example, 26° reads 2.0x, and
        // anything at or below 20° caps at 2.6x.
        Label(new Rect(slateX + (slateW * 0.48f), slateY + 4f, (slateW * 0.52f) - 12f, 24f),
            $"{statStr}   |   DEPTH -{Mathf.RoundToInt(depthMeters)}m   |   {(WardlinkCameraRig.WideFov / Mathf.Max(WardlinkCameraRig.NarrowFov, rig.CurrentFov)):0.0}x",
            _monoSmallRight, ColCyanDim);

        var feedY = slateY + headerH + 6f;
        var feedRect = new Rect(slateX + 4f, feedY, feedW, feedH);
        GUI.DrawTexture(feedRect, rig.FeedTexture, ScaleMode.StretchToFill, false);
        DrawInFeedIffPips(rig.ScryCamera, feedRect, tel, compact: false);
        GUI.DrawTextureWithTexCoords(feedRect, _scanTex!, new Rect(0, 0, 1f, feedH / 4f));
        CornerBrackets(feedRect.x + 10f, feedRect.y + 10f, feedRect.width - 20f, feedRect.height - 20f, 18f, 1.5f,
            new Color(ColCyan.r, ColCyan.g, ColCyan.b, 0.48f));

        // Four 5-px ticks around the feed centre, with a small gap so the exact centre stays
        // visible.
        var reticleCx = feedRect.x + (feedRect.width * 0.5f);
        var reticleCy = feedRect.y + (feedRect.height * 0.5f);
        RectFill(reticleCx - 8f, reticleCy, 5f, 1f, ColCyanDim);
        RectFill(reticleCx + 4f, reticleCy, 5f, 1f, ColCyanDim);
        RectFill(reticleCx, reticleCy - 8f, 1f, 5f, ColCyanDim);
        RectFill(reticleCx, reticleCy + 4f, 1f, 5f, ColCyanDim);

        if (tel.WallBreached)
        {
            const float alrW = 280f;
            RectFill(reticleCx - alrW * 0.5f, feedRect.y + 12f, alrW, 24f, new Color(0.16f, 0.02f, 0.03f, 0.88f));
            RectBorder(reticleCx - alrW * 0.5f, feedRect.y + 12f, alrW, 24f, 1.5f, blinkRec ? ColDrain : ColWarn);
            Label(new Rect(reticleCx - (alrW * 0.5f), feedRect.y + 13f, alrW, 22f), "▲ CITADEL WALL BREACHED // 0%",
                _monoSmall, blinkRec ? ColDrain : ColWarn);
        }

        // The side panel matches the feed's top and height. curY then walks down it, and each
        // block adds its own height.
        var panX = feedRect.xMax + 8f;
        var panY = feedY;
        var panH = feedH;
        RectFill(panX, panY, panelW, panH, ColBgPanel);
        RectBorder(panX, panY, panelW, panH, 1f, new Color(ColCyan.r, ColCyan.g, ColCyan.b, 0.25f));

        var curY = panY + 8f;
        var innerX = panX + 10f;
        var innerW = panelW - 20f;

        Label(new Rect(innerX, curY, innerW, 15f), "DEFENSE INTEGRITY", _monoSmallLeft, ColCyanDim);
        curY += 17f;

        DrawFullMetricBar(innerX, curY, innerW, "WALL", tel.WallHp, tel.WallMaxHp, tel.WallRatio, tel.WallBreached ? ColDrain : Color.Lerp(ColWarn, ColCyan, tel.WallRatio), tel.WallRepairFlash01, tel.WallBreached ? "BREACH" : null);
        curY += 28f;

        DrawFullMetricBar(innerX, curY, innerW, "KING", tel.KingHp, tel.KingMaxHp, tel.KingRatio, tel.KingHitFlash01 > 0.1f ? ColWarn : ColBrass, 0f, null);
        curY += 32f;

        Label(new Rect(innerX, curY, innerW * 0.55f, 15f), "BIO-FLUX (HP/s)", _monoSmallLeft, ColCyanDim);
        Label(new Rect(innerX + (innerW * 0.45f), curY, innerW * 0.55f, 15f),
            $"+{Mathf.RoundToInt(tel.HealFluxPerSec)}  /  -{Mathf.RoundToInt(tel.DrainFluxPerSec)}",
            _monoSmallRight, tel.HealFluxPerSec > 2f ? ColHeal : ColCyan);
        curY += 17f;

        // The graph takes 23% of the feed height, held to 62–96 px.
        var oscH = Mathf.Clamp(feedH * 0.23f, 62f, 96f);
        DrawFluxOscilloscope(new Rect(innerX, curY, innerW, oscH), tel, showLabels: true);
        curY += oscH + 8f;

        Label(new Rect(innerX, curY, innerW * 0.6f, 15f), "SQUAD LINK", _monoSmallLeft, ColCyanDim);
        Label(new Rect(innerX + (innerW * 0.4f), curY, innerW * 0.6f, 15f), $"Σ+{Mathf.RoundToInt(tel.TotalSessionHeals)} HP", _monoSmallRight, ColHeal);
        curY += 17f;

        // Rows fill whatever height remains above the feed's bottom, 26 px each, with at least one
        // row even when no space is left. For example, 130 px leaves room for 5 rows.
        var listH = (feedY + feedH) - 6f - curY;
        var maxRows = Mathf.Max(1, Mathf.FloorToInt(listH / 26f));
        for (var i = 0; i < tel.Squad.Count && i < maxRows; i++)
            DrawSquadRow(innerX, curY + (i * 26f), innerW, tel.Squad[i], rig);

        var foY = panY + feedH + 6f;
        RectFill(slateX, foY, slateW, footerH, ColBgDeep);

        var tabX = slateX + 8f;
        var tabCount = rig.Channels.Count;
        // Tabs share 54% of the slate width and are held to 48–92 px each. For example, on a 1280
        // px slate, 5 channels get 92 px, and 12 channels get about 53.6 px.
        var cellW = Mathf.Clamp((slateW * 0.54f / Mathf.Max(1, tabCount)) - 4f, 48f, 92f);

        for (var tab = 0; tab < tabCount; tab++)
        {
            var isActive = tab == rig.ActiveChannelIndex;
            var chObj = rig.Channels[tab];
            var tabColor = isActive ? ColCyan : (chObj.TargetDead ? ColDrain : ColCyanDim);

            RectFill(tabX, foY + 6f, cellW, footerH - 12f, isActive ? new Color(0.1f, 0.28f, 0.36f, 0.92f) : new Color(1f, 1f, 1f, 0.05f));
            RectBorder(tabX, foY + 6f, cellW, footerH - 12f, 1f, tabColor);
            // Squad-follow tabs show the first six characters of the title. Other tabs are named
            // by position: index 0 is OVW, 1 is GATE, and any other is KING. Reordering channels
            // therefore changes these labels.
            var tabName = chObj.Kind == ChannelKind.SquadFollow ? (chObj.Title.Length > 6 ? chObj.Title[..6] : chObj.Title) : (tab == 0 ? "OVW" : tab == 1 ? "GATE" : "KING");
            Label(new Rect(tabX, foY + 6f, cellW, footerH - 12f), $"{tab + 1}:{tabName}", _monoTiny, tabColor);
            tabX += cellW + 4f;
        }

        // Only the pip and stow keys come from the caller. The other key names in this hint are
        // fixed text.
        var ctrlHint = $"[LMB/RMB] CAM  ·  [SCRL] ZOOM  ·  [F] AUTO  ·  [G] PING  ·  [{pipKeyName}] PIP  ·  [{toggleKeyName}] STOW";
        Label(new Rect(slateX + (slateW * 0.54f), foY + 6f, (slateW * 0.46f) - 10f, footerH - 12f), ctrlHint, _monoSmallRight, ColCyanDim);
    }

    // ============================================================
    // MICRO WIDGETS
    // ============================================================
    static void DrawMiniMetricBar(float x, float y, float w, string tag, float ratio, Color col, float healFlash)
    {
        // The tag takes the first 38 px and the bar starts 40 px in. The fill is clamped to the
        // range 0–1.
        Label(new Rect(x, y - 2f, 38f, 16f), tag, _monoTiny, col);
        var bx = x + 40f;
        var bw = w - 40f;
        RectFill(bx, y + 3f, bw, 8f, new Color(1f, 1f, 1f, 0.1f));
        // Above a flash of 0.05 the fill blends toward heal green in proportion to the flash.
        RectFill(bx, y + 3f, bw * Mathf.Clamp01(ratio), 8f,
            healFlash > 0.05f ? Color.Lerp(col, ColHeal, healFlash) : col);
    }

    static void DrawFullMetricBar(float x, float y, float w, string tag, float hp, float maxHp, float ratio, Color col, float flash, string? overrideRight)
    {
        Label(new Rect(x, y, 48f, 14f), tag, _monoSmallLeft, col);
        // The override text replaces the numbers, for example BREACH. Rounding up means any
        // fraction of health left, such as 0.2, still shows as 1.
        var txt = overrideRight ?? $"{Mathf.CeilToInt(hp)}/{Mathf.CeilToInt(maxHp)}";
        // The number switches fully to heal green during a flash, while the bar below only blends
        // toward it.
        var hpCol = flash > 0.05f ? ColHeal : col;
        Label(new Rect(x + 48f, y, w - 48f, 14f), txt, _monoSmallRight, hpCol);

        RectFill(x, y + 15f, w, 8f, new Color(1f, 1f, 1f, 0.09f));
        var tint = flash > 0.05f ? Color.Lerp(col, ColHeal, flash) : col;
        RectFill(x, y + 15f, w * Mathf.Clamp01(ratio), 8f, tint);
    }

    static void DrawFluxOscilloscope(Rect r, WardlinkTelemetry tel, bool showLabels)
    {
        RectFill(r.x, r.y, r.width, r.height, new Color(0.01f, 0.02f, 0.035f, 0.92f));
        RectBorder(r.x, r.y, r.width, r.height, 1f, new Color(ColCyan.r, ColCyan.g, ColCyan.b, 0.22f));

        var centerY = r.y + (r.height * 0.5f);
        RectFill(r.x + 1f, centerY, r.width - 2f, 1f, new Color(1f, 1f, 1f, 0.14f));

        // The scale starts at 40, so quiet periods don't stretch small values to full height. For
        // example, a peak of 20 draws at half amplitude, and a peak of 100 becomes the new full
        // scale.
        var maxV = 40f;
        const int n = WardlinkTelemetry.WaveformSamples;
        for (var i = 0; i < n; i++)
        {
            if (tel.HealWaveform[i] > maxV) maxV = tel.HealWaveform[i];
            if (tel.DrainWaveform[i] > maxV) maxV = tel.DrainWaveform[i];
        }

        // Heal bars rise above the centre line and drain bars fall below it, each up to half the
        // height minus 3 px.
        var amp = (r.height * 0.5f) - 3f;
        var barW = (r.width - 6f) / n;
        var drawW = Mathf.Max(1.5f, barW - 1f);

        for (var i = 0; i < n; i++)
        {
            // Reads 64 samples as a ring starting at WaveformHead and wrapping, so both arrays
            // must hold at least 64 entries.
            var arrIdx = (tel.WaveformHead + i) % n;
            var healUnit = tel.HealWaveform[arrIdx];
            var drainUnit = tel.DrainWaveform[arrIdx];
            var cx = r.x + 3f + (i * barW);

            // Samples of 0.2 or less are skipped. Anything larger gets at least 1.5 px so it stays
            // visible.
            if (healUnit > 0.2f)
            {
                var h = Mathf.Clamp((healUnit / maxV) * amp, 1.5f, amp);
                RectFill(cx, centerY - h, drawW, h, ColHeal);
            }
            if (drainUnit > 0.2f)
            {
                var h = Mathf.Clamp((drainUnit / maxV) * amp, 1.5f, amp);
                // Drain bars start one pixel below the centre so they don't cover the baseline.
                RectFill(cx, centerY + 1f, drawW, h, ColDrain);
            }
        }

        if (showLabels)
        {
            Label(new Rect(r.x + 4f, r.y + 1f, 56f, 13f), "+HEAL", _monoTiny, new Color(ColHeal.r, ColHeal.g, ColHeal.b, 0.65f));
            Label(new Rect(r.x + 4f, r.yMax - 14f, 56f, 13f), "-DRAIN", _monoTiny, new Color(ColDrain.r, ColDrain.g, ColDrain.b, 0.65f));
        }
    }

    static void DrawSquadRow(float x, float y, float w, WardlinkTelemetry.SquadMemberVital m, WardlinkCameraRig rig)
    {
        // Highlights the member that the active squad-follow channel is tracking, matched by
        // SteamId.
        var matchingFollow = rig.Channels.Count > 0
                             && rig.Channels[rig.ActiveChannelIndex].Kind == ChannelKind.SquadFollow
                             && rig.Channels[rig.ActiveChannelIndex].TargetSteamId == m.SteamId;
        if (matchingFollow)
        {
            RectFill(x - 3f, y - 1f, w + 6f, 23f, new Color(0.10f, 0.26f, 0.34f, 0.45f));
        }

        var shortName = m.Name.Length > 10 ? m.Name[..10] : m.Name;
        // A dead member shows DOWN, a member in a cave shows the rounded depth, and anyone else
        // shows SURF.
        var modeTag = m.IsDead ? "DOWN" : m.IsInCave ? $"-{Mathf.RoundToInt(m.CaveDepth)}m" : "SURF";

        var nameCol = m.IsDead ? ColDrain : (matchingFollow ? ColCyan : Color.white);
        Label(new Rect(x, y, w * 0.62f, 13f), shortName, _monoSmallLeft, nameCol);

        // Colour and word use different thresholds. Between 0.15 and 0.2 of heal flash the tag
        // turns green but still shows the mode, and above 0.2 it reads +HEAL.
        var modeCol = m.HealFlash01 > 0.15f ? ColHeal : (m.HitFlash01 > 0.15f ? ColDrain : ColCyanDim);
        var modeWord = m.HealFlash01 > 0.2f ? "+HEAL" : modeTag;
        Label(new Rect(x + (w * 0.55f), y, w * 0.45f, 13f), modeWord, _monoSmallRight, modeCol);

        RectFill(x, y + 14f, w, 6f, new Color(1f, 1f, 1f, 0.10f));

        // The health colour runs from drain red at 0 to green at full. A heal flash takes priority
        // over a hit flash, which whitens the bar by up to 65%.
        var ringCol = m.IsDead ? ColDrain : Color.Lerp(ColDrain, new Color(0.28f, 0.88f, 0.54f, 0.95f), m.Ratio);
        if (m.HealFlash01 > 0.05f) ringCol = Color.Lerp(ringCol, ColHeal, m.HealFlash01);
        else if (m.HitFlash01 > 0.05f) ringCol = Color.Lerp(ringCol, Color.white, m.HitFlash01 * 0.65f);

        RectFill(x, y + 14f, w * m.Ratio, 6f, ringCol);
    }

    /// <summary> Draws scanning tracking brackets over targets synced on the render feed. </summary>
    static void DrawInFeedIffPips(Camera? scryCam, Rect viewRect, WardlinkTelemetry tel, bool compact)
    {
        // Projects through the camera that renders the feed and maps the result into viewRect
        // rather than the whole screen, so markers line up with wherever the feed is drawn.
        if (scryCam == null) return;

        // The local player is matched by playerID so that their own squad marker is skipped.
        var localSteamId = GameManager.Instance?.LocalPlayer != null ? GameManager.Instance.LocalPlayer.playerID : 0uL;

        // 1. Squad Pips
        for (var idx = 0; idx < tel.Squad.Count; idx++)
        {
            var m = tel.Squad[idx];
            if (m.Player == null || m.SteamId == localSteamId) continue;

            // The point is lifted 1.9 m to sit above the player. A depth of 0.5 or less means the
            // point is behind or too close to the camera, and the edge margins keep brackets from
            // spilling outside the feed.
            var world = m.Player.transform.position + (Vector3.up * 1.9f);
            var screen = scryCam.WorldToViewportPoint(world);
            if (screen.z <= 0.5f || screen.x < 0.03f || screen.x > 0.97f || screen.y < 0.05f || screen.y > 0.95f) continue;

            var px = viewRect.x + (screen.x * viewRect.width);
            // Viewport y grows upward and GUI y grows downward, so the value is flipped.
            var py = viewRect.y + ((1f - screen.y) * viewRect.height);

            var pipCol = m.IsDead ? ColDrain : (m.HealFlash01 > 0.15f ? ColHeal : ColCyan);
            // Compact mode draws a smaller bracket with no name or health strip, which suits the
            // small monitor.
            var ps = compact ? 10f : 14f;

            CornerBrackets(px - (ps * 0.5f), py - (ps * 0.5f), ps, ps, 4f, 1.5f, pipCol);
            if (!compact)
            {
                var shortN = m.Name.Length > 9 ? m.Name[..9] : m.Name;
                Label(new Rect(px - 48f, py - 22f, 96f, 14f), shortN, _monoTiny, pipCol);
                RectFill(px - 16f, py + (ps * 0.5f) + 2f, 32f, 3f, new Color(0f, 0f, 0f, 0.7f));
                RectFill(px - 16f, py + (ps * 0.5f) + 2f, 32f * m.Ratio, 3f, m.HealFlash01 > 0.1f ? ColHeal : ColCyan);
            }
        }

        // 2. King Marker
        if (LevelManager.Instance?.King != null && !LevelManager.Instance.King.IsDestroyed)
        {
            // The king marker is raised 2.2 m and uses the same depth and edge limits as squad
            // markers.
            var kPos = LevelManager.Instance.King.transform.position + (Vector3.up * 2.2f);
            var kScreen = scryCam.WorldToViewportPoint(kPos);
            if (kScreen.z > 0.5f && kScreen.x > 0.03f && kScreen.x < 0.97f && kScreen.y > 0.05f && kScreen.y < 0.95f)
            {
                var kx = viewRect.x + (kScreen.x * viewRect.width);
                var ky = viewRect.y + ((1f - kScreen.y) * viewRect.height);
                CornerBrackets(kx - 8f, ky - 8f, 16f, 16f, 5f, 1.5f, ColBrass);
                if (!compact) Label(new Rect(kx - 30f, ky - 22f, 60f, 14f), "★ KING", _monoTiny, ColBrass);
            }
        }

        // 3. Elite Boss Markers
        if (compact) return;
        // The compact monitor returns before this point. The full slate scans the scene for
        // enemies on every call that reaches here.
        foreach (var enemy in Object.FindObjectsByType<EnemyController>(FindObjectsSortMode.None))
        {
            // Only living, active elite bosses get a marker.
            if (enemy == null || enemy.isDead || !enemy.IsEliteBoss || !enemy.gameObject.activeInHierarchy)
                continue;

            var bPos = enemy.transform.position + (Vector3.up * 2f);
            var bScreen = scryCam.WorldToViewportPoint(bPos);
            if (bScreen.z <= 0.5f || bScreen.x < 0.03f || bScreen.x > 0.97f || bScreen.y < 0.05f || bScreen.y > 0.95f)
                continue;

            var bx = viewRect.x + (bScreen.x * viewRect.width);
            var by = viewRect.y + ((1f - bScreen.y) * viewRect.height);
            CornerBrackets(bx - 10f, by - 10f, 20f, 20f, 6f, 2f, ColDrain);
            Label(new Rect(bx - 30f, by - 23f, 60f, 14f), "▲ BOSS", _monoTiny, ColDrain);
        }
    }
}
