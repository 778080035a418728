/*
 * The one live controller, created by WardlinkPlugin and kept across scenes. Each frame, on unscaled
 * time, it ticks the telemetry, keeps the ping channel registered, counts down the ping toast, ticks
 * the camera rig and reads the keys. The slate is stowed, raised or shown as picture-in-picture:
 * stowed, the toggle key raises it; raised, the pip key goes to picture-in-picture and the toggle key
 * stows it; in picture-in-picture the pip key raises it again and the toggle key turns it off. While
 * it is raised the mouse and F/G work the slate, and the Harmony prefixes keep the player's tools and
 * camera look still. The 3D slate is built under the main camera on raising and rises with the open
 * progress; it is removed once stowed. OnGUI hands the HUD whatever the state shows.
 */
#nullable enable

using StonewardsWardlink.CameraSys;
using StonewardsWardlink.Net;
using StonewardsWardlink.Telemetry;
using StonewardsWardlink.UI;
using StonewardsWardlink.World;
using UnityEngine;

namespace StonewardsWardlink
{
    /// <summary>Starts and joins the Wardlink parts: telemetry, ping sync, camera rig, slate model and HUD.</summary>
    public sealed class WardlinkController : MonoBehaviour
    {
        private enum SlateState
        {
            Stowed,
            Raised,
            PictureInPicture
        }

        /// <summary>Seconds the open progress takes to run from 0 to 1, or back.</summary>
        private const float OpenSeconds = 0.35f;
        /// <summary>How far below its rest position the 3D slate sits when fully stowed.</summary>
        private const float StowDrop = 0.4f;
        private const float PipWidthScale = 0.2f;

        public static WardlinkController? Instance { get; private set; }

        public KeyCode ToggleKey = KeyCode.T;
        public KeyCode PipKey = KeyCode.P;

        private readonly WardlinkTelemetry _telemetry = new WardlinkTelemetry();
        private WardlinkCameraRig? _rig;
        private WardlinkSlateModel? _slate;
        private SlateState _state;
        private float _open01;

        public bool IsBlockingToolsAndLook => _state == SlateState.Raised;

        private void Awake()
        {
            Instance = this;
            _telemetry.OnWallBreachedEvent += () => _rig?.OnWallBreached();
        }

        private void OnDestroy()
        {
            ForceCloseAndReleaseAll();
            if (Instance == this) Instance = null;
        }

        private void Update()
        {
            float dt = Time.unscaledDeltaTime;
            _telemetry.Tick(dt);
            WardlinkPingSync.EnsureInitialized();
            WardlinkPingSync.IncomingToastTimer = Mathf.Max(0f, WardlinkPingSync.IncomingToastTimer - dt);
            _rig?.Tick(dt);
            HandleKeys();
            AnimateSlate(dt);
        }

        private void HandleKeys()
        {
            if (Input.GetKeyDown(ToggleKey))
                _state = _state == SlateState.Stowed ? SlateState.Raised : SlateState.Stowed;
            else if (Input.GetKeyDown(PipKey) && _state != SlateState.Stowed)
                _state = _state == SlateState.Raised ? SlateState.PictureInPicture : SlateState.Raised;

            if (_state == SlateState.Stowed) return;
            _rig ??= new WardlinkCameraRig(_telemetry);
            if (_state != SlateState.Raised) return;

            // LMB and RMB are the previous and next channel.
            if (Input.GetMouseButtonDown(0)) _rig.PreviousChannel();
            if (Input.GetMouseButtonDown(1)) _rig.NextChannel();
            if (Input.mouseScrollDelta.y != 0f) _rig.Zoom(Input.mouseScrollDelta.y);
            if (Input.GetKeyDown(KeyCode.F)) _rig.AutoDirector = !_rig.AutoDirector;
            if (Input.GetKeyDown(KeyCode.G)) SendPing(_rig);
        }

        private void AnimateSlate(float dt)
        {
            bool raised = _state == SlateState.Raised;
            _open01 = Mathf.Clamp01(_open01 + (raised ? dt : -dt) / OpenSeconds);

            var cam = Camera.main;
            // The rig goes with its camera, as on a scene change, but its materials do not.
            if (_slate != null && !_slate.Root) DestroySlate();
            if (raised && _slate == null && cam != null)
                _slate = WardlinkSlateModel.BuildHandheldRig(cam.transform, _rig!.FeedTexture);
            if (_slate == null) return;

            if (!raised && _open01 <= 0f)
            {
                DestroySlate();
                return;
            }

            _slate.Root.transform.localPosition = new Vector3(0f, -0.45f - (1f - _open01) * StowDrop, 0.48f);
        }

        private void SendPing(WardlinkCameraRig rig)
        {
            var channel = rig.Channels[rig.ActiveChannelIndex];
            ulong target = channel.Kind == ChannelKind.SquadFollow ? channel.TargetSteamId : 0;
            string name = TryGetLocalVital(out var me) ? me.Name : string.Empty;
            WardlinkPingSync.SendMinePing(target, name, Mathf.RoundToInt(LocalDepth()), channel.Title);
        }

        private bool TryGetLocalVital(out WardlinkTelemetry.SquadMemberVital vital)
        {
            var local = GameManager.Instance != null ? GameManager.Instance.LocalPlayer : null;
            foreach (var m in _telemetry.Squad)
            {
                if (local == null || m.Player != local) continue;
                vital = m;
                return true;
            }

            vital = default;
            return false;
        }

        /// <summary>The local player's cave depth in metres, 0 on the surface.</summary>
        private float LocalDepth() => TryGetLocalVital(out var me) && me.IsInCave ? me.CaveDepth : 0f;

        private void OnGUI()
        {
            WardlinkHud.DrawIncomingPingToast();
            string toggleName = ToggleKey.ToString();
            string pipName = PipKey.ToString();
            switch (_state)
            {
                case SlateState.Stowed:
                    WardlinkHud.DrawStowedSignalBadge(_telemetry, LocalDepth(), toggleName, _open01);
                    break;
                case SlateState.PictureInPicture:
                    WardlinkHud.DrawPipMonitor(_rig!, _telemetry, PipWidthScale, toggleName, pipName);
                    break;
                default:
                    WardlinkHud.DrawHandheldSlate(_rig!, _telemetry, LocalDepth(), _open01, toggleName, pipName);
                    break;
            }
        }

        /// <summary>
        /// Stows at once and frees the camera, its texture and the slate model; the telemetry and the
        /// ping channel start afresh, so the next game starts clean.
        /// </summary>
        public void ForceCloseAndReleaseAll()
        {
            _state = SlateState.Stowed;
            _open01 = 0f;
            DestroySlate();
            _rig?.Release();
            _rig = null;
            _telemetry.Reset();
            WardlinkPingSync.Dispose();
            WardlinkSlateModel.ResetCaches();
        }

        /// <summary>Each build makes its own HideAndDontSave materials, so they go with the model.</summary>
        private void DestroySlate()
        {
            if (_slate == null) return;
            foreach (var m in _slate.Materials)
                Destroy(m);
            Destroy(_slate.Root);
            _slate = null;
        }
    }
}
