// The rules the jobs rest on: telemetry thresholds and windows, ping records, the channel list and
// the Harmony prefixes.
using System.Linq;
using StonewardsWardlink.Net;
using StonewardsWardlink.Telemetry;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace StonewardsWardlink.Tests;

/// <summary>
/// Each test here runs against the fresh world and reset engine loop that the WardlinkRun
/// constructor builds, so values set on World apply only to that test.
/// </summary>
public sealed class RuleTests : WardlinkRun
{
    [Fact]
    public void Telemetry_BreachFiresOnceOnAFallAndOncePerTick()
    {
        // A second wall at 500 health lets the test check that two walls reaching zero on the same
        // tick still raise the event once.
        var second = new GameObject("Wall2").AddComponent<WallStats>();
        second.currentHealth = second.currentMaxHealth = 500f;
        var tel = new WardlinkTelemetry();
        int fired = 0;
        tel.OnWallBreachedEvent += () => fired++;
        // The first tick records baseline readings, so the later ticks are measured against these
        // values.
        tel.Tick(0.1f);

        // A wall at 0.005 health is expected not to count as breached, which is why the count is
        // still zero after this tick.
        World.WallStats.currentHealth = 0.005f;
        tel.Tick(0.1f);
        Assert.Equal(0, fired);

        World.WallStats.currentHealth = 1000f;
        tel.Tick(0.1f);
        World.WallStats.currentHealth = 0f;
        second.currentHealth = 0f;
        tel.Tick(0.1f);
        tel.Tick(0.1f);
        Assert.Equal(1, fired);
        Assert.True(tel.WallBreached);
        Assert.Equal(7.9f, tel.WallBreachAlertTimer, 3);
    }

    [Fact]
    public void Telemetry_ReadingsAfterResetAreBaselinesOnly()
    {
        var tel = new WardlinkTelemetry();
        int fired = 0;
        tel.OnWallBreachedEvent += () => fired++;
        tel.Tick(0.1f);
        // Reset is called after the baseline tick, so the large drops on the next tick must count
        // only as new baselines: no event, hit flash or drain sample.
        tel.Reset();

        World.WallStats.currentHealth = 0f;
        World.King.NetworkcurrentHealth = 100f;
        World.Durin.PlayerStats.NetworksyncCurrentHealth = 10f;
        tel.Tick(0.2f);

        Assert.Equal(0, fired);
        Assert.Equal(0f, tel.KingHitFlash01);
        Assert.Equal(0f, tel.DrainWaveform[0]);
        Assert.Equal(0f, tel.Squad.Single(m => m.Name == "Durin").HitFlash01);
    }

    [Fact]
    public void Telemetry_RepairAndKingHitNeedMoreThanHalfAPoint()
    {
        // The wall is set before the telemetry is built so that its first tick takes 500 as the
        // baseline.
        World.WallStats.currentHealth = 500f;
        var tel = new WardlinkTelemetry();
        tel.Tick(0.01f);

        // Changes of exactly half a point in either direction must leave both flashes at zero, and
        // changes of 1.1 must set both to full.
        World.WallStats.currentHealth = 500.5f;
        World.King.NetworkcurrentHealth = 499.5f;
        tel.Tick(0.01f);
        Assert.Equal(0f, tel.WallRepairFlash01);
        Assert.Equal(0f, tel.KingHitFlash01);

        World.WallStats.currentHealth = 501.1f;
        World.King.NetworkcurrentHealth = 498.9f;
        tel.Tick(0.01f);
        Assert.Equal(1f, tel.WallRepairFlash01);
        Assert.Equal(1f, tel.KingHitFlash01);
    }

    [Fact]
    public void Telemetry_FluxWindowsBecomeRatesAndTheRingKeepsItsOrder()
    {
        // Durin starts at 97 and rises to 100, a heal of 3 points that the asserts below expect to
        // see as the session heal total.
        World.Durin.PlayerStats.NetworksyncCurrentHealth = 97f;
        var tel = new WardlinkTelemetry();
        tel.Tick(0.01f);
        World.Durin.PlayerStats.NetworksyncCurrentHealth = 100f;
        tel.Tick(0.14f);

        Assert.Equal(20f, tel.HealWaveform[0], 3);
        Assert.Equal(8.4f, tel.HealFluxPerSec, 3);
        Assert.Equal(3f, tel.TotalSessionHeals, 3);
        Assert.Equal(1, tel.WaveformHead);

        // After WaveformSamples - 1 more ticks the head wraps back to zero while slot 0 still
        // holds the first sample, and the next tick overwrites slot 0 with a zero reading.
        for (int i = 0; i < WardlinkTelemetry.WaveformSamples - 1; i++) tel.Tick(0.14f);
        Assert.Equal(0, tel.WaveformHead);
        Assert.Equal(20f, tel.HealWaveform[0], 3);
        tel.Tick(0.14f);
        Assert.Equal(0f, tel.HealWaveform[0]);
    }

    [Fact]
    public void Telemetry_SquadSortsSurfaceFirstThenBySteamIdAndNamesTheNameless()
    {
        // A blank name on Durin with netId 1234 is expected to show as DWARF-34, and Thrain's
        // playerID of 999 is expected to put him last among the underground members.
        World.Durin.playerName = " ";
        World.Durin.netId = 1234;
        World.Thrain.playerID = 999;
        var tel = new WardlinkTelemetry();

        tel.Tick(0.1f);
        Assert.Equal(new[] { "Brokk", "DWARF-34", "Thrain" }, tel.Squad.Select(m => m.Name));

        // Moving Thrain to the origin puts him at the surface, and he is then expected to lead the
        // list ahead of the ID order.
        MoveTo(World.Thrain, 0f, 0f, 0f);
        tel.Tick(0.1f);
        Assert.Equal(new[] { "Thrain", "Brokk", "DWARF-34" }, tel.Squad.Select(m => m.Name));
    }

    [Theory]
    [InlineData(1002ul, 77ul, "SWWL|PING|0|Durin|3|x")]
    [InlineData(1001ul, DemoLobby, "SWWL|PING|0|Brokk|3|x")]
    [InlineData(1002ul, DemoLobby, "SWWL|MARK|0|Durin|3|x")]
    [InlineData(1002ul, DemoLobby, "SWWL|PING|0|Durin|3")]
    [InlineData(1002ul, DemoLobby, "SWWL|PING|1003|Durin|3|x")]
    [InlineData(1002ul, DemoLobby, "PING|0|Durin|3|x|y")]
    public void PingRecords_AreDroppedUnlessAnotherMemberAddressesUs(ulong sender, ulong lobby, string text)
    {
        WardlinkPingSync.EnsureInitialized();

        Post(sender, text, lobby);

        Assert.Equal(0f, WardlinkPingSync.IncomingToastTimer);
        Assert.Empty(Chimes);
        // The same checks then pass a well-formed record from 1002 to 1001, so a dropped row
        // cannot be caused by a broken listener.
        Post(1002, "SWWL|PING|1001|Durin|3|x");
        Assert.Equal("◈ WARDLINK // DURIN (-3m MINE): x", WardlinkPingSync.LastIncomingToast);
        Assert.Single(Chimes);
    }

    private const ulong DemoLobby = Examples.DemoWorld.LobbyId;

    [Fact]
    public void PingSend_ReplacesPipesAndDropsRecordsOver512BytesOrWithoutALobby()
    {
        // Pipes inside the name and the note are turned into spaces, so they can't add fields to
        // the record.
        WardlinkPingSync.SendMinePing(0, "Bro|kk", 3, "a|b");
        Assert.Equal("SWWL|PING|0|Bro kk|3|a b", Assert.Single(LobbyChat));

        // The record prefix "SWWL|PING|0|Brokk|3|" is 20 bytes, so a 493-byte note makes 513 bytes
        // and is dropped, while 492 makes exactly 512 and is sent.
        WardlinkPingSync.SendMinePing(0, "Brokk", 3, new string('x', 493));
        Assert.Single(LobbyChat);
        WardlinkPingSync.SendMinePing(0, "Brokk", 3, new string('x', 492));
        Assert.Equal(2, LobbyChat.Count);

        // Clearing the lobby id on the only LobbyService is expected to stop sending.
        Object.FindObjectsByType<LobbyService>(FindObjectsSortMode.None).Single().CurrentLobbyId = 0;
        WardlinkPingSync.SendMinePing(0, "Brokk", 3, "x");
        Assert.Equal(2, LobbyChat.Count);
    }

    [Fact]
    public void Channels_KeepTheirTargetWhenTheSquadReordersAndStayInRangeWhenItLeaves()
    {
        Load();
        Raise();
        // Three right clicks step the channel to CH-04, which is Durin in the starting order.
        Frame(KeyCode.Mouse1);
        Frame(KeyCode.Mouse1);
        Frame(KeyCode.Mouse1);
        Assert.Equal("◈ WARDLINK // CH-04 · Durin", Header);

        // Moving Durin below and Thrain to the surface reorders the squad, and the header follows
        // Durin to CH-05 instead of keeping the number.
        MoveTo(World.Durin, 0f, -5f, 0f);
        MoveTo(World.Thrain, 0f, 0f, 0f);
        Frame();
        Assert.Equal("◈ WARDLINK // CH-05 · Durin", Header);

        // When Durin is destroyed his channel index is past the end of the shorter list, so it is
        // expected to drop to the last channel, CH-04 Thrain.
        Object.Destroy(World.Durin.gameObject);
        Frame();
        Assert.Equal("◈ WARDLINK // CH-04 · Thrain", Header);
    }

    [Fact]
    public void HarmonyPrefixes_LetActionsAndLookThroughWithNoController()
    {
        Load();
        // Destroying the controller leaves the patched InputManager and interaction code with no
        // Instance, and look input and both mouse actions must still go through.
        Object.Destroy(WardlinkController.Instance!.gameObject);
        var look = new InputManager();

        Input.SetAxis("Mouse Y", -1f);
        Assert.Equal(new Vector2(0f, -1f), look.CameraLook);
        Frame(KeyCode.Mouse0, KeyCode.Mouse1);
        Assert.Equal(1, World.Interaction.PrimaryActions);
        Assert.Equal(1, World.Interaction.SecondaryActions);
        NetworkHelper.Instance.RPCEndGame();
    }
}
