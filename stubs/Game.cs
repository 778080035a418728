// Stand-ins for the game's own types (host: the game is not rebuilt), in the global namespace as the
// mod uses them. Singletons set Instance in Awake. Ground level is y = 0: below it a player is in a
// cave, and the depth is how far below. The methods that Harmony patches are kept from inlining.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;

public sealed class LevelManager : MonoBehaviour
{
    public static LevelManager Instance { get; private set; }
    public Wall Wall;
    public King King;

    void Awake() => Instance = this;

    public bool IsInCave(Vector3 position, float margin) => position.y < -margin;
    public float GetCaveDepth(Vector3 position) => -position.y;
}

public sealed class Wall : MonoBehaviour
{
    public WallStats Stats;
}

public sealed class WallStats : MonoBehaviour
{
    public float currentHealth;
    public float currentMaxHealth;
    public bool IsDestroyed;
}

public sealed class King : NetworkBehaviour
{
    public float NetworkcurrentHealth;
    public float NetworkcurrentMaxHealth;
    public bool IsDestroyed;
}

public sealed class NetworkHelper : MonoBehaviour
{
    public static NetworkHelper Instance { get; private set; }
    public int currentWaveIndex;

    void Awake() => Instance = this;

    /// <summary>Ends the game on every client; the stand-in has nothing more to end.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCEndGame() { }
}

public sealed class DayNightManager : MonoBehaviour
{
    public enum CyclePhase { Day, Night }

    public static DayNightManager Instance { get; private set; }
    public CyclePhase CurrentPhase;

    void Awake() => Instance = this;
}

public sealed class EnemyController : MonoBehaviour
{
    public bool isDead;
    public bool IsEliteBoss;
}

public sealed class FirstPersonController : NetworkBehaviour
{
    public static readonly List<FirstPersonController> LocalPlayers = new List<FirstPersonController>();
    public string playerName;
    public ulong playerID;

    public PlayerStats PlayerStats => GetComponent<PlayerStats>();

    void Awake() => LocalPlayers.Add(this);
    void OnDestroy() => LocalPlayers.Remove(this);
}

public sealed class PlayerStats : MonoBehaviour
{
    public float NetworksyncCurrentHealth;
    public float NetworksyncMaxHealth;
    public bool isDead;
}

public sealed class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }
    public FirstPersonController LocalPlayer;

    void Awake() => Instance = this;
}

/// <summary>The player's tools: the mouse buttons work them, and each use is counted.</summary>
public sealed class PlayerInteraction : MonoBehaviour
{
    public int PrimaryActions;
    public int SecondaryActions;

    void Update()
    {
        if (Input.GetMouseButtonDown(0)) OnPrimaryAction();
        if (Input.GetMouseButtonDown(1)) OnSecondaryAction();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnPrimaryAction() => PrimaryActions++;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSecondaryAction() => SecondaryActions++;
}

public sealed class InputManager
{
    public Vector2 CameraLook
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
    }
}

public sealed class SteamManager : MonoBehaviour
{
    static SteamManager _instance;

    public static bool Initialized => _instance != null;

    void Awake() => _instance = this;
}

public sealed class PlatformServices : MonoBehaviour
{
    public static PlatformServices Instance { get; private set; }
    public ulong OwnPlayerId;

    void Awake() => Instance = this;

    public ulong GetOwnPlayerId() => OwnPlayerId;
}

public sealed class LobbyService : MonoBehaviour
{
    public static LobbyService Instance { get; private set; }
    public ulong CurrentLobbyId;

    void Awake() => Instance = this;
}
