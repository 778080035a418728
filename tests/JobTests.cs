// One test for each job in SCOPE.md, run through WardlinkPlugin as the mod loader starts it.
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using StonewardsWardlink.Audio;
using StonewardsWardlink.Examples;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace StonewardsWardlink.Tests;

/// <summary>
/// Assertions read what the stub GUI recorded in the latest frame, because RunFrame clears
/// GUI.Labels and GUI.Textures before each OnGUI pass; a check made with no frame in between still
/// sees the earlier frame's drawing.
/// </summary>
public sealed class JobTests : WardlinkRun
{
    [Fact]
    public void Load_PatchesTheGameAndKeepsOneControllerAcrossScenes()
    {
        var controller = Load();

        EngineLoop.LoadScene();

        // The implicit bool of UnityEngine.Object is false for a destroyed object even while the
        // C# reference is still set, so this fails if the scene load destroyed the controller.
        Assert.True(controller && WardlinkController.Instance == controller);
        Assert.Single(Object.FindObjectsByType<WardlinkController>(FindObjectsSortMode.None));
        var patched = Harmony.GetPatchInfo(AccessTools.Method(typeof(PlayerInteraction), nameof(PlayerInteraction.OnPrimaryAction)));
        Assert.Contains(WardlinkPlugin.PluginGuid, patched.Owners);
    }

    [Fact]
    public void Telemetry_TicksEachFrameIntoTheSlate()
    {
        Load();
        Raise();
        World.Durin.PlayerStats.NetworksyncCurrentHealth = 60f;
        Frames(2);

        var labels = Labels;
        Assert.Contains("W04 · 1 HOSTILES   |   DEPTH -0m   |   1.0x", labels);
        Assert.Contains("1000/1000", labels);
        Assert.Contains("500/500", labels);
        // The regex takes the one label starting with "+0  /" and needs a minus followed by a
        // whole number with no leading zero, such as "+0  /  -40"; "-0" fails it.
        Assert.Matches(new Regex(@"^\+0  /  -[1-9]\d*$"), labels.Single(l => l.StartsWith("+0  /")));
        var rows = labels.SkipWhile(l => !l.StartsWith("Σ")).Skip(1).Take(6);
        // The six labels after the row that starts with Σ pair each mate's name with a depth
        // readout: SURF for Brokk and Durin, and -24m for Thrain.
        Assert.Equal(new[] { "Brokk", "SURF", "Durin", "SURF", "Thrain", "-24m" }, rows);
    }

    [Fact]
    public void StowedBadge_ShowsDepthWallAndTheBreachBannerWhileTheAlertRuns()
    {
        Load();
        MoveTo(World.Local, 0f, -9f, 0f);
        Frame();
        Assert.Contains("WARDLINK · -9m [T]", Labels);
        Assert.Contains("WL 100% · +0 / -0", Labels);

        World.WallStats.currentHealth = 0f;
        Frame();
        Assert.Contains("▲ WARDLINK // WALL BREACHED — [T] LIVE FEED", Labels);
        Assert.Contains("WARDLINK // BREACH [T]", Labels);

        // After 81 more frames the banner is gone but the badge still reads BREACH, so the banner
        // times out while the badge keeps the breach state.
        Frames(81);
        Assert.DoesNotContain("▲ WARDLINK // WALL BREACHED — [T] LIVE FEED", Labels);
        Assert.Contains("WARDLINK // BREACH [T]", Labels);
    }

    [Fact]
    public void RaiseAndStow_ShowsTheSlateAndBlocksToolsAndLookOnlyWhileRaised()
    {
        var controller = Load();
        var look = new InputManager();
        Raise();

        Assert.True(controller.IsBlockingToolsAndLook);
        Assert.Contains("◈ WARDLINK // CH-01 · OVERVIEW", Labels);
        Assert.Contains("1:OVW", Labels);
        Assert.Contains("[LMB/RMB] CAM  ·  [SCRL] ZOOM  ·  [F] AUTO  ·  [G] PING  ·  [P] PIP  ·  [T] STOW", Labels);
        var slate = Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None).Single(g => g.name == "Wardlink_SubSlateRig");
        Assert.True(slate.transform.parent == Camera.main!.transform);
        var screen = Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None).Single(g => g.name == "Wardlink_LiveFeedQuad");
        Assert.Same(ScryCamera.targetTexture, screen.GetComponent<MeshRenderer>().sharedMaterial.mainTexture);
        Input.SetAxis("Mouse X", 2f);
        // Input.Clear runs only at the end of RunFrame, so the axis set just above is still in
        // place here; a zero look therefore comes from the raised slate and not from cleared
        // input.
        Assert.Equal(Vector2.zero, look.CameraLook);
        Frame(KeyCode.Mouse0);
        Assert.Equal(0, World.Interaction.PrimaryActions);

        Frame(KeyCode.T);
        Assert.False(controller.IsBlockingToolsAndLook);
        Frames(3);
        // Destruction is immediate in this stub, so the slate's implicit bool has turned false
        // within the frames after the stow.
        Assert.False(slate);
        Input.SetAxis("Mouse X", 2f);
        Assert.Equal(new Vector2(2f, 0f), look.CameraLook);
        Frame(KeyCode.Mouse0);
        Assert.Equal(1, World.Interaction.PrimaryActions);

        Raise();
        EngineLoop.LoadScene();
        DemoWorld.Build();
        Frame();
        slate = Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None).Single(g => g.name == "Wardlink_SubSlateRig");
        Assert.True(slate.transform.parent == Camera.main!.transform);
    }

    [Fact]
    public void Channels_WalkRoundAndMoveTheScryCamera()
    {
        // A texture drawn with this tint marks the followed mate's row: there is none on the KING
        // channel and exactly one once CH-04 follows Durin.
        var followRow = new Color(0.10f, 0.26f, 0.34f, 0.45f);
        Load();
        Raise();

        Frame(KeyCode.Mouse1);
        Frame();
        Assert.Equal("◈ WARDLINK // CH-02 · GATE", Header);
        Assert.Contains("▲ BOSS", Labels);
        Frame(KeyCode.Mouse1);
        Frame();
        Assert.Equal("◈ WARDLINK // CH-03 · KING", Header);
        Assert.Contains("★ KING", Labels);
        Assert.DoesNotContain(GUI.Textures, t => t.color.Equals(followRow));
        Frame(KeyCode.Mouse1);
        Frame();
        Assert.Equal("◈ WARDLINK // CH-04 · Durin", Header);
        Assert.Single(GUI.Textures, t => t.color.Equals(followRow));
        // In the stub's +z forward space, behind means -z, so the scry camera should sit 2.5 above
        // and 4 behind Durin, to within 0.01.
        var behind = World.Durin.transform.position + new Vector3(0f, 2.5f, -4f);
        Assert.True((ScryCamera.transform.position - behind).magnitude < 0.01f);
        // Mouse1 steps forward and wraps from CH-05 to CH-01, while Mouse0 steps back and wraps
        // from CH-01 to CH-05.
        Frame(KeyCode.Mouse1);
        Frame(KeyCode.Mouse1);
        Assert.Equal("◈ WARDLINK // CH-01 · OVERVIEW", Header);
        Frame(KeyCode.Mouse0);
        Assert.Equal("◈ WARDLINK // CH-05 · Thrain", Header);
        Assert.Contains("5:Thrain", Labels);
    }

    [Fact]
    public void Zoom_ScrollMovesTheReadoutWithinOneToTwoPointSix()
    {
        Load();
        Raise();
        // Takes the last space-separated word of the single DEPTH label, for example "1.0x" from
        // "W04 · 1 HOSTILES   |   DEPTH -0m   |   1.0x".
        string Zoom() => Labels.Single(l => l.Contains("DEPTH")).Split(' ').Last();

        Scroll(1f);
        Assert.Equal("1.1x", Zoom());
        // A large scroll in each direction tests the clamps: the readout stops at 2.6x, where the
        // scry camera's field of view is 20, and comes back no lower than 1.0x.
        Scroll(20f);
        Assert.Equal("2.6x", Zoom());
        Assert.Equal(20f, ScryCamera.fieldOfView);
        Scroll(-20f);
        Assert.Equal("1.0x", Zoom());
    }

    [Fact]
    public void AutoDirector_CutsToTheBusiestMateAndToGateOnABreach()
    {
        Load();
        Raise();
        World.Thrain.PlayerStats.NetworksyncCurrentHealth = 20f;
        Frame();

        Frame(KeyCode.F);
        Frame();
        Assert.Equal("◈ WARDLINK // CH-05 · Thrain  [AUTO-CUT]", Header);

        // A breach takes over from the followed mate, and the next frame's auto cut goes to the
        // GATE channel.
        World.WallStats.currentHealth = 0f;
        Frame();
        Assert.Equal("◈ WARDLINK // CH-02 · GATE  [AUTO-CUT]", Header);
    }

    [Fact]
    public void PictureInPicture_ShowsTheCornerMonitorWithoutBlocking()
    {
        var controller = Load();
        Raise();

        Frame(KeyCode.P);
        Assert.Contains("[P] FULL  [T] OFF", Labels);
        Assert.Contains("CH-01 · OVERVIEW", Labels);
        Assert.Contains("WALL", Labels);
        Assert.False(controller.IsBlockingToolsAndLook);
        Frame(KeyCode.Mouse0);
        Assert.Equal(1, World.Interaction.PrimaryActions);

        Frame(KeyCode.P);
        Frame();
        Assert.Equal("◈ WARDLINK // CH-01 · OVERVIEW", Header);

        Frame(KeyCode.P);
        Frame(KeyCode.T);
        Assert.Contains("WARDLINK · -0m [T]", Labels);
        Assert.DoesNotContain("[P] FULL  [T] OFF", Labels);
    }

    [Fact]
    public void SendPing_PostsToEveryoneOrToTheFollowedMate()
    {
        Load();
        Raise();
        Frame(KeyCode.G);
        // With CH-01 shown, the ping carries target 0, the sender Brokk, depth 0 and the channel
        // name.
        Assert.Equal("SWWL|PING|0|Brokk|0|OVERVIEW", LobbyChat.Last());

        MoveTo(World.Local, 0f, -12.4f, 0f);
        Frame(KeyCode.Mouse1);
        Frame(KeyCode.Mouse1);
        // Three Mouse1 presses reach CH-04 · Durin, so the ping is addressed to 1002, the id that
        // Post below uses for Durin, and the -12.4m depth is sent as 12.
        Frame(KeyCode.Mouse1);
        Frame(KeyCode.G);
        Assert.Equal("SWWL|PING|1002|Brokk|12|Durin", LobbyChat.Last());
    }

    [Fact]
    public void ReceivePing_ShowsAFadingToastAndPlaysTheChime()
    {
        Load();
        Frame();
        Post(1002, "SWWL|PING|0|Durin|24|GATE");
        Frame();

        const string toast = "◈ WARDLINK // DURIN (-24m MINE): GATE";
        Assert.Contains(toast, Labels);
        Assert.Equal(new[] { (WardlinkAudio.PingChime, 0.55f, 1f) }, Chimes);
        Frames(39);
        // After 39 more frames the toast has faded below half alpha, and 3 frames after that it is
        // gone.
        Assert.True(GUI.Labels.Single(l => l.text == toast).color.a < 0.5f);
        Frames(3);
        Assert.DoesNotContain(toast, Labels);
    }

    [Fact]
    public void EndOfGame_StowsAtOnceAndReleasesCameraTextureAndSlate()
    {
        var controller = Load();
        Raise();

        // No frame runs between the end-game call and the asserts, so the stow and the release of
        // the camera, the texture and the slate all happen inside the call, leaving only the main
        // camera.
        NetworkHelper.Instance.RPCEndGame();

        Assert.False(controller.IsBlockingToolsAndLook);
        Assert.Empty(Object.FindObjectsByType<RenderTexture>(FindObjectsSortMode.None));
        Assert.Equal(new[] { Camera.main }, Object.FindObjectsByType<Camera>(FindObjectsSortMode.None));
        Assert.DoesNotContain(Object.FindObjectsByType<GameObject>(FindObjectsSortMode.None), g => g.name == "Wardlink_SubSlateRig");
        Frame();
        Assert.Contains("WARDLINK · -0m [T]", Labels);
    }
}
