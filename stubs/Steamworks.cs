// Stand-in for Steamworks.NET (host: Steam is not rebuilt): an in-memory lobby chat. A message is
// stored under its sender and raises LobbyChatMsg_t to every registered callback at once. The
// current member is SteamUser.CurrentMember; Post lets another member of a lobby speak, so that one
// process plays both ends.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) => m_SteamID = id;
    }

    public enum EChatEntryType { k_EChatEntryTypeInvalid = 0, k_EChatEntryTypeChatMsg = 1 }

    public struct LobbyChatMsg_t
    {
        public ulong m_ulSteamIDLobby;
        public ulong m_ulSteamIDUser;
        public byte m_eChatEntryType;
        public uint m_iChatID;
    }

    public sealed class Callback<T> : IDisposable
    {
        public delegate void DispatchDelegate(T param);

        static readonly List<Callback<T>> Registered = new List<Callback<T>>();
        readonly DispatchDelegate _func;

        Callback(DispatchDelegate func) => _func = func;

        public static Callback<T> Create(DispatchDelegate func)
        {
            var cb = new Callback<T>(func);
            Registered.Add(cb);
            return cb;
        }

        public void Dispose() => Registered.Remove(this);

        internal static void Raise(T param)
        {
            foreach (var cb in Registered.ToArray()) cb._func(param);
        }
    }

    public static class SteamUser
    {
        /// <summary>Stand-in: the Steam id of the member this process plays.</summary>
        public static ulong CurrentMember { get; set; }

        public static CSteamID GetSteamID() => new CSteamID(CurrentMember);
    }

    public static class SteamMatchmaking
    {
        static readonly List<(ulong lobby, ulong sender, byte[] body, EChatEntryType type)> Entries =
            new List<(ulong, ulong, byte[], EChatEntryType)>();

        public static bool SendLobbyChatMsg(CSteamID steamIDLobby, byte[] pvMsgBody, int cubMsgBody)
        {
            var body = new byte[cubMsgBody];
            Array.Copy(pvMsgBody, body, cubMsgBody);
            Post(steamIDLobby, SteamUser.GetSteamID(), body, EChatEntryType.k_EChatEntryTypeChatMsg);
            return true;
        }

        /// <summary>Stand-in: a message from any member of the lobby.</summary>
        public static void Post(CSteamID lobby, CSteamID sender, byte[] body, EChatEntryType type)
        {
            Entries.Add((lobby.m_SteamID, sender.m_SteamID, body, type));
            Callback<LobbyChatMsg_t>.Raise(new LobbyChatMsg_t
            {
                m_ulSteamIDLobby = lobby.m_SteamID,
                m_ulSteamIDUser = sender.m_SteamID,
                m_eChatEntryType = (byte)type,
                m_iChatID = (uint)(Entries.Count - 1),
            });
        }

        public static int GetLobbyChatEntry(CSteamID steamIDLobby, int iChatID, out CSteamID pSteamIDUser,
            byte[] pvData, int cubData, out EChatEntryType peChatEntryType)
        {
            pSteamIDUser = default;
            peChatEntryType = EChatEntryType.k_EChatEntryTypeInvalid;
            if (iChatID < 0 || iChatID >= Entries.Count || Entries[iChatID].lobby != steamIDLobby.m_SteamID) return 0;
            var e = Entries[iChatID];
            int n = Math.Min(cubData, e.body.Length);
            Array.Copy(e.body, pvData, n);
            pSteamIDUser = new CSteamID(e.sender);
            peChatEntryType = e.type;
            return n;
        }
    }
}
