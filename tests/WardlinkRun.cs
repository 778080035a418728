// Shared set-up: each test gets a fresh stand-in world (the example host's) and reads the frame's
// labels and the lobby chat the way a player would see them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BepInEx.Bootstrap;
using StonewardsWardlink.Examples;
using StonewardsWardlink.Net;
using Steamworks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StonewardsWardlink.Tests;

/// <summary>
/// Base for every test class, so xUnit builds a new instance for each test and calls Dispose after
/// it. The assembly attribute above turns off parallel runs because the engine loop, input and ping
/// state are static.
/// </summary>
public abstract class WardlinkRun : IDisposable
{
    protected readonly DemoWorld World;
    /// <summary>
    /// Filled by the chat callback with every lobby message read back as UTF-8, including messages
    /// the mod sends itself.
    /// </summary>
    protected readonly List<string> LobbyChat = new();
    private readonly Callback<LobbyChatMsg_t> _chat;

    /// <summary>
    /// The static toast timer is cleared here because it would otherwise keep its value from the
    /// last test.
    /// </summary>
    protected WardlinkRun()
    {
        EngineLoop.Reset();
        WardlinkPingSync.IncomingToastTimer = 0f;
        World = DemoWorld.Build();
        _chat = Callback<LobbyChatMsg_t>.Create(ev =>
        {
            // Each entry is read into a 1024-byte buffer, and only the n bytes returned are
            // decoded.
            var buf = new byte[1024];
            int n = SteamMatchmaking.GetLobbyChatEntry(new CSteamID(ev.m_ulSteamIDLobby), (int)ev.m_iChatID, out _, buf,
                buf.Length, out _);
            LobbyChat.Add(Encoding.UTF8.GetString(buf, 0, n));
        });
    }

    /// <summary>
    /// The callback is disposed first so that no message is added to LobbyChat while the loop and
    /// ping sync are being torn down.
    /// </summary>
    public void Dispose()
    {
        _chat.Dispose();
        EngineLoop.Reset();
        WardlinkPingSync.Dispose();
    }

    protected static WardlinkController Load()
    {
        // Loading the plugin through the chainloader is expected to create
        // WardlinkController.Instance, which the return reads.
        Chainloader.Load(typeof(WardlinkPlugin));
        return WardlinkController.Instance!;
    }

    protected static void Frame(params KeyCode[] keys)
    {
        // Keys are pressed before the frame runs so that the single 0.1 s frame sees them.
        foreach (var key in keys) Input.Press(key);
        EngineLoop.RunFrame(0.1f);
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Frame();
    }

    protected static void Raise()
    {
        // T is pressed, and two more empty frames then pass before the test reads the panel.
        Frame(KeyCode.T);
        Frames(2);
    }

    protected static void Scroll(float y)
    {
        Input.mouseScrollDelta = new Vector2(0f, y);
        Frame();
    }

    protected static List<string> Labels => GUI.Labels.Select(l => l.text).ToList();
    /// <summary>
    /// Single throws when no header label or more than one is drawn.
    /// </summary>
    protected static string Header => Labels.Single(l => l.StartsWith("◈ WARDLINK // CH"));
    /// <summary>
    /// The scry camera is found as the only camera that renders into a target texture.
    /// </summary>
    protected static Camera ScryCamera => UnityEngine.Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).Single(c => c.targetTexture != null);

    protected static void Post(ulong sender, string text, ulong lobby = DemoWorld.LobbyId) =>
        SteamMatchmaking.Post(new CSteamID(lobby), new CSteamID(sender), Encoding.UTF8.GetBytes(text),
            EChatEntryType.k_EChatEntryTypeChatMsg);

    /// <summary>
    /// Every clip each AudioSource has played, with its volume and pitch, gathered across all
    /// sources in the scene.
    /// </summary>
    protected static List<(AudioClip clip, float volume, float pitch)> Chimes =>
        UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None).SelectMany(s => s.Played).ToList();

    protected static void MoveTo(Component c, float x, float y, float z) => c.transform.position = new Vector3(x, y, z);
}
