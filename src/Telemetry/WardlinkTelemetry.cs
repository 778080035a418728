/*
 * Polls the scene on each Tick to build read-only figures for the overlay: total health over every
 * WallStats object, king health, wave number, night phase, living enemies and each local player's
 * vitals. Previous readings are kept per object, keyed by Unity instance ID, and compared with new
 * ones. These comparisons raise a wall breach (OnWallBreachedEvent plus an 8 s alert), repair and
 * hit flashes, and per-player heal and damage deltas. The deltas pile up in windows that are
 * turned into per-second rates about seven times a second, then smoothed and written to two
 * 64-sample ring buffers. Tick expects unscaled frame time and does nothing while
 * LevelManager.Instance is null.
 */
#nullable enable

using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

namespace StonewardsWardlink.Telemetry
{
    /// <summary>
    /// Client-side signals for Wardlink: wall/king totals, local heal/drain flux windows, squad vitals.
    /// </summary>
    public sealed class WardlinkTelemetry
    {
        /// <summary>
        /// Ring-buffer length; at one sample per 0.14 s this holds roughly 9 s of flux history.
        /// </summary>
        public const int WaveformSamples = 64;

        // --- Core fortress vitals ---
        public float WallHp { get; private set; }
        /// <summary>
        /// Max values and ratios start at 1 so bars read full before the first real reading, and a
        /// zero max can never reach a division.
        /// </summary>
        public float WallMaxHp { get; private set; } = 1f;
        public float WallRatio { get; private set; } = 1f;
        public bool WallBreached { get; private set; }
        public float WallBreachAlertTimer { get; private set; }
        public float WallRepairFlash01 { get; private set; }

        public float KingHp { get; private set; }
        public float KingMaxHp { get; private set; } = 1f;
        public float KingRatio { get; private set; } = 1f;
        public float KingHitFlash01 { get; private set; }

        public int WaveNumber { get; private set; }
        public int SurfaceEnemiesAlive { get; private set; }
        public bool IsNightWave { get; private set; }

        // --- Sustain flux (healing received by local dwarf) ---
        public float HealFluxPerSec { get; private set; }
        public float DrainFluxPerSec { get; private set; }
        public float NetFluxPerSec => HealFluxPerSec - DrainFluxPerSec;
        public float TotalSessionHeals { get; private set; }

        /// <summary>
        /// Ring buffers of raw per-second rates; WaveformHead is the next slot to write, so reading
        /// from it onward gives oldest to newest.
        /// </summary>
        public readonly float[] HealWaveform = new float[WaveformSamples];
        public readonly float[] DrainWaveform = new float[WaveformSamples];
        public int WaveformHead { get; private set; }

        // --- Squad ---
        public readonly List<SquadMemberVital> Squad = new List<SquadMemberVital>(8);

        private readonly Dictionary<int, TrackedPlayerState> _playerStates =
            new Dictionary<int, TrackedPlayerState>(12);

        private readonly Dictionary<int, float> _prevWallHps =
            new Dictionary<int, float>(4);

        private float _prevKingHp = -1f;
        private float _sampleTimer;
        private float _accumHealWindow;
        private float _accumDrainWindow;
        private float _enemyCountTimer;

        public event Action? OnWallBreachedEvent;

        /// <summary>
        /// Clearing the previous-reading maps and setting _prevKingHp to -1 means the first
        /// readings after a reset set baselines only, with no breach, repair, hit or flux events.
        /// </summary>
        public void Reset()
        {
            _playerStates.Clear();
            _prevWallHps.Clear();
            _prevKingHp = -1f;
            Squad.Clear();
            Array.Clear(HealWaveform, 0, WaveformSamples);
            Array.Clear(DrainWaveform, 0, WaveformSamples);
            WaveformHead = 0;
            _sampleTimer = 0f;
            _accumHealWindow = 0f;
            _accumDrainWindow = 0f;
            _enemyCountTimer = 0f;
            HealFluxPerSec = 0f;
            DrainFluxPerSec = 0f;
            TotalSessionHeals = 0f;
            WallBreached = false;
            WallBreachAlertTimer = 0f;
            WallRepairFlash01 = 0f;
            KingHitFlash01 = 0f;
            SurfaceEnemiesAlive = 0;
        }

        public void Tick(float unscaledDt)
        {
            if (LevelManager.Instance == null)
                return;

            // The alert lasts 8 s; the repair flash fades from 1 to 0 in about 0.56 s at 1.8 per
            // second, the king flash in 0.5 s at 2 per second.
            if (WallBreachAlertTimer > 0f)
                WallBreachAlertTimer = Mathf.Max(0f, WallBreachAlertTimer - unscaledDt);
            if (WallRepairFlash01 > 0f)
                WallRepairFlash01 = Mathf.Max(0f, WallRepairFlash01 - unscaledDt * 1.8f);
            if (KingHitFlash01 > 0f)
                KingHitFlash01 = Mathf.Max(0f, KingHitFlash01 - unscaledDt * 2f);

            UpdateWallAndKing(unscaledDt);

            // The scene-wide enemy search runs at most every 0.25 s rather than every tick; the
            // wave and night values refresh on the same timer.
            _enemyCountTimer -= unscaledDt;
            if (_enemyCountTimer <= 0f)
            {
                _enemyCountTimer = 0.25f;
                // The wave index is zero-based, so index 0 is shown as wave 1; 1 is also shown
                // when there is no NetworkHelper.
                WaveNumber = NetworkHelper.Instance != null
                    ? NetworkHelper.Instance.currentWaveIndex + 1
                    : 1;
                IsNightWave = DayNightManager.Instance != null &&
                              DayNightManager.Instance.CurrentPhase == DayNightManager.CyclePhase.Night;

                var enemies = UnityEngine.Object.FindObjectsByType<EnemyController>(
                    FindObjectsSortMode.None);
                int alive = 0;
                for (int i = 0; i < enemies.Length; i++)
                {
                    var e = enemies[i];
                    // Destroyed, dead or inactive enemies are not counted.
                    if (e != null && !e.isDead && e.gameObject.activeInHierarchy)
                        alive++;
                }

                SurfaceEnemiesAlive = alive;
            }

            UpdateSquadAndFlux(unscaledDt);
        }

        private void UpdateWallAndKing(float dt)
        {
            var walls = UnityEngine.Object.FindObjectsByType<WallStats>(FindObjectsSortMode.None);
            float total = 0f;
            float maxTotal = 0f;
            bool anyBreached = false;
            bool transitionedToBreach = false;

            // Prefer the full stone ring; fall back to primary wall stats object
            if (walls.Length == 0 && LevelManager.Instance.Wall != null &&
                LevelManager.Instance.Wall.Stats != null)
            {
                walls = new[] { LevelManager.Instance.Wall.Stats };
            }

            for (int wi = 0; wi < walls.Length; wi++)
            {
                var w = walls[wi];
                if (w == null) continue;

                // Readings are keyed by instance ID, so each wall piece keeps its own previous
                // health across ticks.
                int id = w.GetInstanceID();
                float hp = Mathf.Max(0f, w.currentHealth);
                // Clamping the max to at least 1 keeps the ratio finite if a wall reports zero or
                // negative max health.
                float mx = Mathf.Max(1f, w.currentMaxHealth);
                total += hp;
                maxTotal += mx;

                if (hp <= 0.001f || w.IsDestroyed)
                    anyBreached = true;

                // A wall seen for the first time only records a baseline. A breach is a drop from
                // above 0.01 to 0.001 or below, so it fires once per fall rather than on every
                // tick at zero. A repair is a rise of more than 0.5 in one tick.
                if (_prevWallHps.TryGetValue(id, out float prev))
                {
                    if (prev > 0.01f && hp <= 0.001f)
                    {
                        transitionedToBreach = true;
                    }
                    else if (hp > prev + 0.5f)
                    {
                        // Wall (or ring) is being repaired
                        WallRepairFlash01 = 1f;
                    }
                }

                _prevWallHps[id] = hp;
            }

            // With no walls found, the previous totals and ratio are kept rather than dropping to
            // zero.
            if (maxTotal > 0f)
            {
                WallHp = total;
                WallMaxHp = maxTotal;
                WallRatio = Mathf.Clamp01(total / maxTotal);
            }

            WallBreached = anyBreached;
            // The event fires at most once per tick, even if several walls fall in the same tick.
            if (transitionedToBreach)
            {
                WallBreachAlertTimer = 8.0f;
                OnWallBreachedEvent?.Invoke();
            }

            var king = LevelManager.Instance.King;
            if (king != null)
            {
                float kh = Mathf.Max(0f, king.NetworkcurrentHealth);
                float km = Mathf.Max(1f, king.NetworkcurrentMaxHealth);
                // No flash on the first reading (_prevKingHp is -1) or when the previous reading
                // was 0; a loss must exceed 0.5 to count.
                if (_prevKingHp > 0f && kh < _prevKingHp - 0.5f)
                    KingHitFlash01 = 1f;
                _prevKingHp = kh;
                KingHp = kh;
                KingMaxHp = km;
                KingRatio = Mathf.Clamp01(kh / km);
            }
        }

        private void UpdateSquadAndFlux(float dt)
        {
            // Rebuilt from scratch every tick, so readers see only players present this tick.
            Squad.Clear();

            var level = LevelManager.Instance;
            foreach (var p in FirstPersonController.LocalPlayers)
            {
                if (p == null || p.PlayerStats == null) continue;

                int id = p.GetInstanceID();
                if (!_playerStates.TryGetValue(id, out var st))
                {
                    st = new TrackedPlayerState();
                    _playerStates[id] = st;
                }

                float hp = Mathf.Max(0f, p.PlayerStats.NetworksyncCurrentHealth);
                float mx = Mathf.Max(1f, p.PlayerStats.NetworksyncMaxHealth);
                bool dead = p.PlayerStats.isDead;

                // PrevHp is -1 for a new player, so their first reading sets the baseline without
                // counting as a heal or loss.
                if (st.PrevHp >= 0f)
                {
                    float dr = hp - st.PrevHp;
                    // Changes within ±0.05 are ignored as noise. For larger heals, the flash grows
                    // by the heal as a share of 18 % of max health, clamped to 0.28–1: with max
                    // 100, a heal of 10 gives 10 / 18 ≈ 0.56.
                    if (dr > 0.05f)
                    {
                        _accumHealWindow += dr;
                        TotalSessionHeals += dr;
                        if (dr >= 1.5f)
                            st.HealFlash = Mathf.Clamp01(st.HealFlash + Mathf.Clamp(dr / (mx * 0.18f), 0.28f, 1f));
                        st.RollingAction = Mathf.Min(100f, st.RollingAction + dr * 0.6f);
                    }
                    else if (dr < -0.05f)
                    {
                        float loss = -dr;
                        _accumDrainWindow += loss;
                        if (loss >= 1.5f)
                            st.HitFlash = Mathf.Clamp01(st.HitFlash + Mathf.Clamp(loss / (mx * 0.18f), 0.28f, 1f));
                        // Damage weighs more than healing in RollingAction (0.9 against 0.6 per
                        // point); the score is capped at 100 and decays by 12 per second.
                        st.RollingAction = Mathf.Min(100f, st.RollingAction + loss * 0.9f);
                    }
                }

                st.PrevHp = hp;

                // Decay status flashes
                st.HealFlash = Mathf.Max(0f, st.HealFlash - dt * 2.2f);
                st.HitFlash = Mathf.Max(0f, st.HitFlash - dt * 2.4f);
                st.RollingAction = Mathf.Max(0f, st.RollingAction - dt * 12f);

                bool inCave = false;
                float depth = 0f;
                try
                {
                    // Any exception leaves the player counted as on the surface at depth 0.
                    inCave = level.IsInCave(p.transform.position, 0f);
                    depth = Mathf.Max(0f, level.GetCaveDepth(p.transform.position));
                }
                catch
                {
                    // optional during partial initialization
                }

                // A blank name falls back to the last two digits of netId, e.g. netId 1234 gives
                // "DWARF-34".
                string name = string.IsNullOrWhiteSpace(p.playerName)
                    ? $"DWARF-{p.netId % 100u}"
                    : p.playerName;

                Squad.Add(new SquadMemberVital
                {
                    Player = p,
                    SteamId = p.playerID,
                    Name = name,
                    Hp = hp,
                    MaxHp = mx,
                    Ratio = Mathf.Clamp01(hp / mx),
                    IsDead = dead,
                    IsInCave = inCave,
                    CaveDepth = depth,
                    HealFlash01 = st.HealFlash,
                    HitFlash01 = st.HitFlash,
                    RecentFluxScore = (inCave ? 0.15f : 1f) *
                                      (st.RollingAction + (dead ? 35f : 0f) +
                                       (1f - Mathf.Clamp01(hp / mx)) * 18f)
                });
            }

            // Stable ordering: depot first (not in cave), then by steam id
            Squad.Sort((a, b) =>
            {
                // Surface players sort before in-cave players, then by ascending SteamId.
                if (a.IsInCave != b.IsInCave) return a.IsInCave ? 1 : -1;
                return a.SteamId.CompareTo(b.SteamId);
            });

            // Flux windows (~7 Hz waveform)
            _sampleTimer += dt;
            if (_sampleTimer >= 0.14f)
            {
                // Dividing the window totals by the elapsed time turns them into per-second rates.
                // For example, 3 hp healed over 0.15 s gives 20/s, and lerping from 0 by 0.42
                // shows 8.4.
                float hz = 1f / _sampleTimer;
                float healRate = _accumHealWindow * hz;
                float drainRate = _accumDrainWindow * hz;
                HealFluxPerSec = Mathf.Lerp(HealFluxPerSec, healRate, 0.42f);
                DrainFluxPerSec = Mathf.Lerp(DrainFluxPerSec, drainRate, 0.42f);

                // The waveform stores the raw rate, while the Flux properties hold the smoothed
                // one.
                HealWaveform[WaveformHead] = healRate;
                DrainWaveform[WaveformHead] = drainRate;
                WaveformHead = (WaveformHead + 1) % WaveformSamples;

                _accumHealWindow = 0f;
                _accumDrainWindow = 0f;
                _sampleTimer = 0f;
            }
        }

        /// <summary>
        /// Per-player history that outlives the per-tick Squad list; PrevHp -1 marks "no reading
        /// yet".
        /// </summary>
        private sealed class TrackedPlayerState
        {
            public float PrevHp = -1f;
            public float HealFlash;
            public float HitFlash;
            public float RollingAction;
        }

        public struct SquadMemberVital
        {
            public FirstPersonController Player;
            public ulong SteamId;
            public string Name;
            public float Hp;
            public float MaxHp;
            public float Ratio;
            public bool IsDead;
            public bool IsInCave;
            public float CaveDepth;
            public float HealFlash01;
            public float HitFlash01;
            public float RecentFluxScore;
        }
    }
}
