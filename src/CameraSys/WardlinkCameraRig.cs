/*
 * The scry camera and its channels. The camera renders into a 16:9 render texture that the HUD and
 * the slate's screen show. The channel list holds OVERVIEW, GATE and KING, then one squad-follow
 * channel per squad mate, and is refreshed from the telemetry's squad on each Tick; the active channel
 * keeps its target when the list changes. Each Tick places the camera for the active channel,
 * looking at its subject. The auto-director cuts to the busiest mate by RecentFluxScore, and to GATE
 * on a breach; every cut is held for a few seconds so the feed does not flicker.
 */
#nullable enable

using System.Collections.Generic;
using StonewardsWardlink.Telemetry;
using UnityEngine;

namespace StonewardsWardlink.CameraSys
{
    public enum ChannelKind
    {
        Overview,
        Gate,
        King,
        SquadFollow
    }

    public sealed class WardlinkChannel
    {
        public string Code = string.Empty;
        public string Title = string.Empty;
        public ChannelKind Kind;
        /// <summary>The followed mate's SteamId; 0 on the fixed channels.</summary>
        public ulong TargetSteamId;
        public bool TargetDead;
    }

    /// <summary>Scry camera, its feed texture and the channels it can show.</summary>
    public sealed class WardlinkCameraRig
    {
        /// <summary>52° reads 1.0x in the HUD's zoom readout, 20° reads 2.6x.</summary>
        public const float WideFov = 52f;
        public const float NarrowFov = 20f;
        /// <summary>Degrees of field of view per unit of scroll.</summary>
        private const float FovPerScroll = 4f;
        private const float CutHoldSeconds = 4f;
        private const int FixedChannels = 3;

        private readonly WardlinkTelemetry _telemetry;
        private float _cutHold;

        public RenderTexture? FeedTexture { get; private set; }
        public Camera? ScryCamera { get; private set; }
        public readonly List<WardlinkChannel> Channels = new List<WardlinkChannel>(8);
        public int ActiveChannelIndex { get; private set; }
        public bool AutoDirector { get; set; }
        public float CurrentFov { get; private set; } = WideFov;

        public WardlinkCameraRig(WardlinkTelemetry telemetry)
        {
            _telemetry = telemetry;
            FeedTexture = new RenderTexture(1024, 576, 16) { hideFlags = HideFlags.HideAndDontSave };
            var camGo = new GameObject("Wardlink_ScryCamera");
            Object.DontDestroyOnLoad(camGo);
            ScryCamera = camGo.AddComponent<Camera>();
            ScryCamera.fieldOfView = CurrentFov;
            ScryCamera.targetTexture = FeedTexture;

            Channels.Add(new WardlinkChannel { Code = "CH-01", Title = "OVERVIEW", Kind = ChannelKind.Overview });
            Channels.Add(new WardlinkChannel { Code = "CH-02", Title = "GATE", Kind = ChannelKind.Gate });
            Channels.Add(new WardlinkChannel { Code = "CH-03", Title = "KING", Kind = ChannelKind.King });
        }

        public void Tick(float unscaledDt)
        {
            RefreshChannels();
            _cutHold -= unscaledDt;
            if (AutoDirector && _cutHold <= 0f)
                CutToBusiestMate();
            PlaceCamera();
        }

        public void PreviousChannel() => CutTo((ActiveChannelIndex + Channels.Count - 1) % Channels.Count);

        public void NextChannel() => CutTo((ActiveChannelIndex + 1) % Channels.Count);

        /// <summary>Scrolling up narrows the field of view, within 20° to 52°.</summary>
        public void Zoom(float scrollDelta)
        {
            CurrentFov = Mathf.Clamp(CurrentFov - scrollDelta * FovPerScroll, NarrowFov, WideFov);
            if (ScryCamera != null) ScryCamera.fieldOfView = CurrentFov;
        }

        public void OnWallBreached()
        {
            if (AutoDirector)
                CutTo(IndexOf(ChannelKind.Gate, 0));
        }

        public void Release()
        {
            if (ScryCamera != null) Object.Destroy(ScryCamera.gameObject);
            if (FeedTexture != null) Object.Destroy(FeedTexture);
            ScryCamera = null;
            FeedTexture = null;
        }

        private void CutTo(int index)
        {
            ActiveChannelIndex = index;
            _cutHold = CutHoldSeconds;
        }

        private int IndexOf(ChannelKind kind, ulong steamId)
        {
            for (int i = 0; i < Channels.Count; i++)
                if (Channels[i].Kind == kind && Channels[i].TargetSteamId == steamId)
                    return i;
            return -1;
        }

        /// <summary>Runs every frame, so the squad channels are reused rather than made anew.</summary>
        private void RefreshChannels()
        {
            var active = Channels[ActiveChannelIndex];
            ChannelKind activeKind = active.Kind;
            ulong activeTarget = active.TargetSteamId;
            var local = GameManager.Instance != null ? GameManager.Instance.LocalPlayer : null;
            int count = FixedChannels;
            foreach (var m in _telemetry.Squad)
            {
                if (local != null && m.SteamId == local.playerID) continue;
                if (count == Channels.Count)
                    Channels.Add(new WardlinkChannel { Code = $"CH-{count + 1:00}", Kind = ChannelKind.SquadFollow });
                var channel = Channels[count++];
                channel.Title = m.Name;
                channel.TargetSteamId = m.SteamId;
                channel.TargetDead = m.IsDead;
            }

            Channels.RemoveRange(count, Channels.Count - count);
            int kept = IndexOf(activeKind, activeTarget);
            ActiveChannelIndex = kept >= 0 ? kept : Mathf.Min(ActiveChannelIndex, Channels.Count - 1);
        }

        private void CutToBusiestMate()
        {
            int best = -1;
            float bestScore = float.MinValue;
            foreach (var m in _telemetry.Squad)
            {
                int index = IndexOf(ChannelKind.SquadFollow, m.SteamId);
                if (index < 0 || m.RecentFluxScore <= bestScore) continue;
                best = index;
                bestScore = m.RecentFluxScore;
            }

            if (best >= 0 && best != ActiveChannelIndex)
                CutTo(best);
        }

        /// <summary>
        /// The camera sits at an offset in the subject's own frame (behind is -z) and looks at a
        /// point 1.5 m above it. OVERVIEW hangs high above the king's citadel.
        /// </summary>
        private void PlaceCamera()
        {
            var level = LevelManager.Instance;
            if (ScryCamera == null || level == null) return;

            var channel = Channels[ActiveChannelIndex];
            Component? subject = channel.Kind switch
            {
                ChannelKind.Gate => level.Wall,
                ChannelKind.SquadFollow => FindMate(channel.TargetSteamId),
                _ => level.King
            };
            if (subject == null) return;

            var offset = channel.Kind switch
            {
                ChannelKind.Overview => new Vector3(0f, 55f, -40f),
                ChannelKind.Gate => new Vector3(0f, 7f, -16f),
                ChannelKind.King => new Vector3(0f, 3f, -7f),
                _ => new Vector3(0f, 2.5f, -4f)
            };
            var target = subject.transform;
            var cam = ScryCamera.transform;
            cam.position = target.position + target.rotation * offset;
            cam.LookAt(target.position + Vector3.up * 1.5f);
        }

        private FirstPersonController? FindMate(ulong steamId)
        {
            foreach (var m in _telemetry.Squad)
                if (m.SteamId == steamId)
                    return m.Player;
            return null;
        }
    }
}
