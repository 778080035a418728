/*
 * Sends and receives depth pings as plain lobby chat text through Steam matchmaking, marked with a
 * fixed prefix so other chat is ignored. EnsureInitialized registers one LobbyChatMsg_t callback
 * once Steam is up. SendMinePing posts a pipe-separated PING record to the current lobby.
 * OnLobbyChat reads each message, keeps only PING records from other players addressed to the
 * local player or to everyone, and turns them into a toast string with a chime.
 */
#nullable enable

using System;
using System.Text;
using StonewardsWardlink.Audio;
using UnityEngine;

namespace StonewardsWardlink.Net
{
    /// <summary>Lightweight lobby chat channel for Wardlink beacons (client-only overlay).</summary>
    public static class WardlinkPingSync
    {
        private const string Prefix = "SWWL|";
        private static Steamworks.Callback<Steamworks.LobbyChatMsg_t>? _cb;
        /// <summary>
        /// One shared receive buffer, reused for every incoming message.
        /// </summary>
        private static readonly byte[] _buf = new byte[1024];

        public static string LastIncomingToast { get; private set; } = string.Empty;
        /// <summary>
        /// Set to 4.2 on each accepted ping; nothing in this class counts it down.
        /// </summary>
        public static float IncomingToastTimer { get; set; }

        public static void EnsureInitialized()
        {
            // Safe to call repeatedly; it registers once and waits until Steam is initialized.
            if (_cb != null || !SteamManager.Initialized) return;
            _cb = Steamworks.Callback<Steamworks.LobbyChatMsg_t>.Create(OnLobbyChat);
        }

        public static void Dispose()
        {
            _cb?.Dispose();
            _cb = null;
        }

        public static ulong GetOwnSteamId()
        {
            // A non-zero id from PlatformServices wins; otherwise the Steam user id is used, or 1
            // when Steam is not initialized.
            if (PlatformServices.Instance != null)
            {
                var localId = PlatformServices.Instance.GetOwnPlayerId();
                if (localId != 0)
                    return localId;
            }

            if (!SteamManager.Initialized) return 1;
            return Steamworks.SteamUser.GetSteamID().m_SteamID;
        }

        public static void SendMinePing(ulong targetSteamId, string senderName, int depthMeters,
            string tag)
        {
            if (!SteamManager.Initialized || LobbyService.Instance == null ||
                LobbyService.Instance.CurrentLobbyId == 0)
                return;

            // Pipes in the name or tag are replaced with spaces so the receiver's split always
            // finds fields 2 to 5 where it expects them.
            string safeName = senderName.Replace('|', ' ');
            string safeTag = tag.Replace('|', ' ');
            string text = $"{Prefix}PING|{targetSteamId}|{safeName}|{depthMeters}|{safeTag}";
            var bytes = Encoding.UTF8.GetBytes(text);
            // Messages longer than 512 UTF-8 bytes are dropped without sending.
            if (bytes.Length > 512) return;

            var lobby = new Steamworks.CSteamID(LobbyService.Instance.CurrentLobbyId);
            Steamworks.SteamMatchmaking.SendLobbyChatMsg(lobby, bytes, bytes.Length);
        }

        private static void OnLobbyChat(Steamworks.LobbyChatMsg_t ev)
        {
            try
            {
                ulong lobbyId = LobbyService.Instance != null
                    ? LobbyService.Instance.CurrentLobbyId
                    : 0;
                if (lobbyId == 0 || ev.m_ulSteamIDLobby != lobbyId) return;

                int n = Steamworks.SteamMatchmaking.GetLobbyChatEntry(
                    new Steamworks.CSteamID(lobbyId), (int)ev.m_iChatID, out var sender, _buf, _buf.Length,
                    out var entryType);
                if (n <= 0 || entryType != Steamworks.EChatEntryType.k_EChatEntryTypeChatMsg) return;

                string raw = Encoding.UTF8.GetString(_buf, 0, n);
                if (!raw.StartsWith(Prefix, StringComparison.Ordinal)) return;
                if (sender.m_SteamID == GetOwnSteamId()) return;

                // The prefix itself ends in a pipe, so a valid record splits into "SWWL", "PING",
                // target, name, depth and tag.
                var parts = raw.Split('|');
                if (parts.Length < 6 || parts[1] != "PING") return;

                // An unparseable target becomes 0 and is then treated like a ping to everyone.
                ulong target = ulong.TryParse(parts[2], out ulong t) ? t : 0;
                string who = parts[3];
                string depth = parts[4];
                string tag = parts[5];

                // Target 0 is a broadcast; any other id must match the local player.
                if (target != 0 && target != GetOwnSteamId())
                    return;

                LastIncomingToast = "◈ WARDLINK // " + who.ToUpperInvariant() + " (-" + depth +
                                    "m MINE): " + tag;
                IncomingToastTimer = 4.2f;
                WardlinkAudio.Play2D(WardlinkAudio.PingChime, 0.55f, 1f);
            }
            catch
            {
                // non-fatal
            }
        }
    }
}
