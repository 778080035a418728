// The example host's small world, built through the stand-ins: a level with a wall and a king, the
// local player with the main camera and two squad mates (Thrain down in a cave), an elite enemy,
// the night's fourth wave and a Steam lobby.
using Steamworks;
using UnityEngine;

namespace StonewardsWardlink.Examples;

/// <summary>
/// Holds the objects Build makes, so the host can reach them after it loads the plugin.
/// </summary>
public sealed class DemoWorld
{
    public const ulong LobbyId = 4242;

    public required LevelManager Level;
    public required WallStats WallStats;
    public required King King;
    public required FirstPersonController Local, Durin, Thrain;
    public required PlayerInteraction Interaction;
    public required EnemyController Boss;

    public static DemoWorld Build()
    {
        new GameObject("Steam").AddComponent<SteamManager>();
        // Matches Brokk's player id below, so lobby messages this process sends come from the
        // local player.
        SteamUser.CurrentMember = 1001;
        new GameObject("Lobby").AddComponent<LobbyService>().CurrentLobbyId = LobbyId;
        // Wave index 3 is the fourth wave, counted from zero.
        new GameObject("Network").AddComponent<NetworkHelper>().currentWaveIndex = 3;
        new GameObject("DayNight").AddComponent<DayNightManager>().CurrentPhase = DayNightManager.CyclePhase.Night;

        var wallGo = new GameObject("Wall");
        wallGo.transform.position = new Vector3(0f, 0f, 30f);
        var wallStats = wallGo.AddComponent<WallStats>();
        wallStats.currentHealth = wallStats.currentMaxHealth = 1000f;
        var king = new GameObject("King").AddComponent<King>();
        king.NetworkcurrentHealth = king.NetworkcurrentMaxHealth = 500f;
        var level = new GameObject("Level").AddComponent<LevelManager>();
        level.Wall = wallGo.AddComponent<Wall>();
        level.Wall.Stats = wallStats;
        level.King = king;

        var local = Player("Brokk", 1001, new Vector3(0f, 0f, -6f));
        var interaction = local.gameObject.AddComponent<PlayerInteraction>();
        // Tagged MainCamera so it is found as Camera.main, under which the controller builds the
        // slate.
        var camGo = new GameObject("PlayerCamera") { tag = "MainCamera" };
        camGo.transform.SetParent(local.transform, false);
        camGo.transform.localPosition = new Vector3(0f, 1.7f, 0f);
        camGo.AddComponent<Camera>();
        // The camera rig skips this player when it builds its squad-follow channels.
        new GameObject("Game").AddComponent<GameManager>().LocalPlayer = local;

        var boss = new GameObject("Boss").AddComponent<EnemyController>();
        boss.IsEliteBoss = true;
        boss.transform.position = new Vector3(4f, 0f, 40f);

        return new DemoWorld
        {
            Level = level, WallStats = wallStats, King = king, Local = local, Interaction = interaction, Boss = boss,
            Durin = Player("Durin", 1002, new Vector3(6f, 0f, 8f)),
            Thrain = Player("Thrain", 1003, new Vector3(-8f, -24f, 12f)),
        };
    }

    /// <summary>
    /// Adds PlayerStats at a full 100 health before the FirstPersonController, whose PlayerStats
    /// property finds it on the same GameObject.
    /// </summary>
    static FirstPersonController Player(string name, ulong steamId, Vector3 position)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        var stats = go.AddComponent<PlayerStats>();
        stats.NetworksyncCurrentHealth = stats.NetworksyncMaxHealth = 100f;
        var player = go.AddComponent<FirstPersonController>();
        player.playerName = name;
        player.playerID = steamId;
        // The cast keeps the low 32 bits; 1001 to 1003 fit, so netId equals the Steam id.
        player.netId = (uint)steamId;
        return player;
    }
}
