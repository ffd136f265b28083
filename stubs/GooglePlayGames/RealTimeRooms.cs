// Stand-in for the Google Play games services plug-in's real-time rooms (IRealTimeMultiplayerClient), plain, not the
// real service: running copies of the program meet through a lobby hub on 127.0.0.1:GAME_ROOM_PORT (default 47777,
// 0 = rooms off). The first copy that needs rooms binds the port and serves the hub (itself in-process, the other
// copies over TCP, on background threads, so it keeps serving while it plays); the hub numbers the copies p_1, p_2,
// ... in joining order, pairs quick games, passes invitations and relays messages. Frames: 4-byte little-endian
// length, then a kind byte and the fields. Every listener callback runs on the main thread at the start of a frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GooglePlayGames.BasicApi.Multiplayer;

namespace GooglePlayGames
{
    internal enum RoomFrame : byte
    {
        Hello = 1, Quick, Invite, Accept, Leave, Data,              // copy -> hub
        Welcome, Progress, Connected, Invited, Message, PeerLeft    // hub -> copy
    }

    internal static class RoomWire
    {
        public static byte[] Make(RoomFrame kind, params object[] fields)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write((byte)kind);
            foreach (object f in fields)
            {
                if (f is string) w.Write((string)f);
                else if (f is int) w.Write((int)f);
                else if (f is float) w.Write((float)f);
                else if (f is bool) w.Write((bool)f);
                else if (f is byte[]) { var b = (byte[])f; w.Write(b.Length); w.Write(b); }
                else if (f is string[]) { var a = (string[])f; w.Write(a.Length); foreach (string s in a) w.Write(s); }
                else throw new ArgumentException("field type " + f);
            }
            w.Flush();
            return stream.ToArray();
        }

        public static byte[] ReadBytes(BinaryReader r) { return r.ReadBytes(r.ReadInt32()); }

        public static string[] ReadStrings(BinaryReader r)
        {
            var a = new string[r.ReadInt32()];
            for (int i = 0; i < a.Length; i++) a[i] = r.ReadString();
            return a;
        }

        public static void WriteFrame(Stream s, byte[] payload)
        {
            var frame = new byte[4 + payload.Length];
            BitConverter.GetBytes(payload.Length).CopyTo(frame, 0);
            payload.CopyTo(frame, 4);
            s.Write(frame, 0, frame.Length);
        }

        /// <summary>The next frame's payload, or null at the end of the stream.</summary>
        public static byte[] ReadFrame(Stream s)
        {
            byte[] head = ReadExactly(s, 4);
            int n = head == null ? -1 : BitConverter.ToInt32(head, 0);
            return n < 0 || n > (16 << 20) ? null : ReadExactly(s, n);
        }

        private static byte[] ReadExactly(Stream s, int n)
        {
            var b = new byte[n];
            for (int o = 0, k; o < n; o += k)
                if ((k = s.Read(b, o, n - o)) <= 0) return null;
            return b;
        }

        /// <summary>Reads frames on a background thread until the stream ends, then calls ended.</summary>
        public static void ReadLoop(string name, Stream s, Action<byte[]> received, Action ended)
        {
            new Thread(() =>
            {
                try { for (byte[] p; (p = ReadFrame(s)) != null; ) received(p); }
                catch (Exception) { }
                ended();
            }) { IsBackground = true, Name = name }.Start();
        }
    }

    // ---------------------------------------------------------------- a copy's side

    internal abstract class RoomLink
    {
        public volatile bool Closed;
        public abstract bool IsHub { get; }
        /// <summary>Another running copy is on the hub too.</summary>
        public abstract bool HasCompany { get; }
        public abstract void Send(byte[] payload);
        public abstract void Close();
    }

    /// <summary>A copy's connection to the hub of another copy.</summary>
    internal sealed class TcpRoomLink : RoomLink
    {
        private readonly TcpClient _tcp;
        private readonly NetworkStream _stream;

        public TcpRoomLink(TcpClient tcp, RoomClient client)
        {
            _tcp = tcp;
            _tcp.NoDelay = true;
            _stream = tcp.GetStream();
            RoomWire.ReadLoop("room link", _stream, p => PlayGamesPlatform.PostFromAnyThread(() => client.OnFrame(this, p)), () =>
            {
                _tcp.Close();
                if (!Closed) PlayGamesPlatform.PostFromAnyThread(() => client.OnLinkLost(this));
            });
        }

        public override bool IsHub { get { return false; } }
        public override bool HasCompany { get { return !Closed; } }
        public override void Close() { Closed = true; _tcp.Close(); }

        public override void Send(byte[] payload)
        {
            lock (_stream)
            {
                try { if (!Closed) RoomWire.WriteFrame(_stream, payload); }
                catch (Exception) { _tcp.Close(); }
            }
        }
    }

    /// <summary>The hub copy's own in-process member of its hub.</summary>
    internal sealed class LocalRoomLink : RoomLink
    {
        private readonly RoomHub _hub;
        private readonly HubMember _member;

        public LocalRoomLink(RoomHub hub, RoomClient client)
        {
            _hub = hub;
            _member = hub.AddMember(p => { if (!Closed) PlayGamesPlatform.PostFromAnyThread(() => client.OnFrame(this, p)); });
            hub.BeginAccepting();
        }

        public string MemberId { get { return _member.Id; } }
        public override bool IsHub { get { return true; } }
        public override bool HasCompany { get { return !Closed && _hub.MemberCount > 1; } }
        public override void Send(byte[] payload) { if (!Closed) _hub.Handle(_member, payload); }
        public override void Close() { Closed = true; _hub.Stop(); }
    }

    internal sealed class RoomClient : IRealTimeMultiplayerClient
    {
        // Failed: OnRoomConnected(false) was given and LeaveRoom has not been called yet.
        private enum State { Idle, Quick, Inviting, Joining, InRoom, Failed }

        internal readonly List<Invitation> PendingInvitations = new List<Invitation>();
        private RoomLink _link;
        private int _port, _request;
        private string _selfId = "", _selfName = "";
        private RealTimeMultiplayerListener _listener;
        private State _state;
        private List<Participant> _participants = new List<Participant>();

        private bool Waiting { get { return _state == State.Quick || _state == State.Inviting || _state == State.Joining; } }
        internal bool InUse { get { return Waiting || _state == State.InRoom || (_link != null && _link.HasCompany); } }
        private string[] PeerIds { get { return _participants.Where(p => p.ParticipantId != _selfId).Select(p => p.ParticipantId).ToArray(); } }

        /// <summary>Joins the hub on the port, or starts it when nothing listens there.</summary>
        internal bool EnsureLinked()
        {
            if (_link != null) return true;
            string setting = Environment.GetEnvironmentVariable("GAME_ROOM_PORT");
            if (!int.TryParse(setting, out _port) || _port < 0 || _port > 65535) _port = 47777;
            if (_port == 0) return false;
            for (int attempt = 0; attempt < 20 && _link == null; attempt++)
            {
                var tcp = new TcpClient();
                try
                {
                    tcp.Connect(IPAddress.Loopback, _port);
                    _link = new TcpRoomLink(tcp, this);
                }
                catch (SocketException)
                {
                    tcp.Close();
                    try { _link = new LocalRoomLink(RoomHub.Start(_port), this); }
                    catch (SocketException) { Thread.Sleep(50); }
                }
            }
            if (_link == null)
            {
                Console.WriteLine("[room] cannot reach or open the hub on 127.0.0.1:" + _port);
                return false;
            }
            _selfName = PlayGamesPlatform.Instance.localUser.userName ?? "";
            _link.Send(RoomWire.Make(RoomFrame.Hello, _selfName));
            var local = _link as LocalRoomLink;
            if (local != null)
            {
                _selfId = local.MemberId;
                Console.WriteLine("[room] hub started on 127.0.0.1:" + _port + " as " + _selfId);
            }
            return true;
        }

        /// <summary>
        /// Unlike the real client, the opponent counts and variant are ignored. The hub always
        /// pairs exactly two copies: the one already waiting with the next caller.
        /// </summary>
        public void CreateQuickGame(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener)
        {
            Begin(listener, State.Quick, RoomFrame.Quick, null, "waiting for an opponent");
        }

        /// <summary>
        /// No player-picking screen appears as in the real client. The counts and variant are
        /// ignored, and the hub invites the earliest-joined other copy.
        /// </summary>
        public void CreateWithInvitationScreen(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener)
        {
            Begin(listener, State.Inviting, RoomFrame.Invite, null, "inviting a friend");
        }

        public void AcceptInvitation(string invitationId, RealTimeMultiplayerListener listener)
        {
            PendingInvitations.RemoveAll(i => i.InvitationId == invitationId);
            Begin(listener, State.Joining, RoomFrame.Accept, invitationId ?? "", "accepting invitation " + invitationId);
        }

        /// <summary>Accepts the oldest pending invitation; with none, the room fails.</summary>
        public void AcceptFromInbox(RealTimeMultiplayerListener listener)
        {
            if (PendingInvitations.Count > 0)
                AcceptInvitation(PendingInvitations[0].InvitationId, listener);
            else
                Fail(listener, "no invitation in the inbox");
        }

        private void Begin(RealTimeMultiplayerListener listener, State state, RoomFrame kind, string invitationId, string what)
        {
            _listener = listener;
            _participants = new List<Participant>();
            _request++;
            if (!PlayGamesPlatform.Instance.localUser.authenticated)
                Fail(listener, "not signed in");
            else if (!EnsureLinked())
                Fail(listener, "rooms are off");
            else
            {
                _state = state;
                _link.Send(invitationId == null ? RoomWire.Make(kind, _request) : RoomWire.Make(kind, _request, invitationId));
                Console.WriteLine("[room] " + what);
            }
        }

        private void Fail(RealTimeMultiplayerListener listener, string reason)
        {
            _listener = listener;
            _state = State.Failed;
            Console.WriteLine("[room] room failed: " + reason);
            PlayGamesPlatform.Post(() => { if (listener != null) listener.OnRoomConnected(false); });
        }

        /// <summary>Ends the wait or the room: OnLeftRoom 15 frames later (nothing when no room is open).</summary>
        public void LeaveRoom()
        {
            if (_state == State.Idle) return;
            _state = State.Idle;
            _request++;
            _participants = new List<Participant>();
            if (_link != null) _link.Send(RoomWire.Make(RoomFrame.Leave));
            Console.WriteLine("[room] left the room");
            var listener = _listener;
            PostLater(15, () => { if (listener != null) listener.OnLeftRoom(); });
        }

        /// <summary>Queues the action that many frames ahead (a service's answer takes a moment).</summary>
        private static void PostLater(int frames, Action action)
        {
            PlayGamesPlatform.Post(frames <= 1 ? action : () => PostLater(frames - 1, action));
        }

        public Participant GetSelf()
        {
            return _participants.FirstOrDefault(p => p.ParticipantId == _selfId) ?? new Participant(_selfId, _selfName);
        }

        /// <summary>Both participants, self included (a copy of the list).</summary>
        public List<Participant> GetConnectedParticipants() { return new List<Participant>(_participants); }

        /// <summary>
        /// Reliable and unreliable messages travel alike over the hub's TCP link, so none is
        /// dropped as the real unreliable channel may drop them.
        /// </summary>
        public void SendMessageToAll(bool reliable, byte[] data)
        {
            if (_state == State.InRoom && _link != null && data != null)
                _link.Send(RoomWire.Make(RoomFrame.Data, reliable, data));
        }

        /// <summary>A frame from the hub, on the main thread.</summary>
        internal void OnFrame(RoomLink link, byte[] payload)
        {
            if (link != _link) return;
            var r = new BinaryReader(new MemoryStream(payload));
            var listener = _listener;
            switch ((RoomFrame)r.ReadByte())
            {
                case RoomFrame.Welcome:
                    _selfId = r.ReadString();
                    if (!link.IsHub) Console.WriteLine("[room] joined the hub on 127.0.0.1:" + _port + " as " + _selfId);
                    break;
                case RoomFrame.Progress:
                {
                    int request = r.ReadInt32();
                    float percent = r.ReadSingle();
                    // Progress comes only as fixed steps, 20 and then 50 percent, before the
                    // connected frame; the real service reports its own values.
                    if (request == _request && Waiting && listener != null) listener.OnRoomSetupProgress(percent);
                    break;
                }
                case RoomFrame.Connected:
                {
                    int request = r.ReadInt32();
                    bool success = r.ReadBoolean();
                    string[] list = RoomWire.ReadStrings(r);
                    string reason = r.ReadString();
                    if (request != _request || !Waiting) break;
                    if (!success) { Fail(listener, reason); break; }
                    _state = State.InRoom;
                    _participants = new List<Participant>();
                    for (int i = 0; i + 1 < list.Length; i += 2) _participants.Add(new Participant(list[i], list[i + 1]));
                    Console.WriteLine("[room] connected: " + string.Join(", ", _participants));
                    if (listener == null) break;
                    listener.OnPeersConnected(PeerIds);
                    if (_state == State.InRoom) listener.OnRoomConnected(true);
                    break;
                }
                case RoomFrame.Invited:
                {
                    var invitation = new Invitation(r.ReadString(), new Participant(r.ReadString(), r.ReadString()));
                    PendingInvitations.Add(invitation);
                    bool autoAccept = PlayGamesPlatform.AutoAcceptNextInvitation;
                    PlayGamesPlatform.AutoAcceptNextInvitation = false;
                    Console.WriteLine("[room] invitation " + invitation.InvitationId + " from " + invitation.Inviter + (autoAccept ? " (auto-accept)" : ""));
                    var received = PlayGamesPlatform.Instance.Configuration.InvitationDelegate;
                    if (received != null) received(invitation, autoAccept);
                    break;
                }
                case RoomFrame.Message:
                {
                    string sender = r.ReadString();
                    bool reliable = r.ReadBoolean();
                    byte[] data = RoomWire.ReadBytes(r);
                    if (_state == State.InRoom && listener != null) listener.OnRealTimeMessageReceived(reliable, sender, data);
                    break;
                }
                case RoomFrame.PeerLeft:
                {
                    string id = r.ReadString();
                    if (_state == State.InRoom && id != _selfId && _participants.RemoveAll(p => p.ParticipantId == id) > 0)
                    {
                        Console.WriteLine("[room] " + id + " left the room");
                        if (listener != null) listener.OnPeersDisconnected(new[] { id });
                    }
                    break;
                }
            }
        }

        /// <summary>The hub went away (its copy quit), on the main thread.</summary>
        internal void OnLinkLost(RoomLink link)
        {
            if (link != _link) return;
            _link = null;
            PendingInvitations.Clear();
            Console.WriteLine("[room] lost the hub");
            if (_state == State.Quick && EnsureLinked())
            {
                _request++;
                _link.Send(RoomWire.Make(RoomFrame.Quick, _request));
                return;
            }
            if (_state == State.InRoom)
            {
                // As for a peer that quit: the room stays open (self only) until the game's LeaveRoom gives
                // OnLeftRoom; an OnLeftRoom now would reset the game's role while its match still runs.
                string[] peers = PeerIds;
                _participants.RemoveAll(p => p.ParticipantId != _selfId);
                foreach (string id in peers) Console.WriteLine("[room] " + id + " left the room");
                if (peers.Length > 0 && _listener != null) _listener.OnPeersDisconnected(peers);
            }
            else if (Waiting)
                Fail(_listener, "lost the hub");
            if (PlayGamesPlatform.Instance.localUser.authenticated)
                EnsureLinked();
        }

        /// <summary>Reset: closes the connection (and the hub, on the copy that serves it) and forgets the room.</summary>
        internal void Shutdown()
        {
            if (_link != null)
            {
                _link.Close();
                Console.WriteLine(_link.IsHub ? "[room] hub closed" : "[room] left the hub");
                _link = null;
            }
            _state = State.Idle;
            _listener = null;
            _participants = new List<Participant>();
            PendingInvitations.Clear();
            _selfId = "";
        }
    }

    // ---------------------------------------------------------------- the hub (served by one copy)

    internal sealed class HubMember
    {
        public string Id, Name = "";
        public int Request;
        public HubMember Peer;
        public string Invitation;        // the invitation this member waits on, as the inviter
        public Action<byte[]> Deliver;
    }

    internal sealed class RoomHub
    {
        private readonly object _lock = new object();
        private readonly TcpListener _listener;
        private readonly List<HubMember> _members = new List<HubMember>();
        private readonly List<HubMember> _quick = new List<HubMember>();
        private readonly List<TcpClient> _connections = new List<TcpClient>();
        private int _memberCount, _invitationCount;
        private bool _stopped;

        private RoomHub(TcpListener listener) { _listener = listener; }

        /// <summary>Binds 127.0.0.1:port (SocketException when taken); BeginAccepting follows once the own member is added.</summary>
        public static RoomHub Start(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            // Plain SO_REUSEADDR, so a copy can take the port over while the old hub's connections are in TIME_WAIT.
            // (SocketOptionName.ReuseAddress also sets SO_REUSEPORT on Linux, which would let two hubs share the port.)
            if (OperatingSystem.IsLinux())
                listener.Server.SetRawSocketOption(1, 2, BitConverter.GetBytes(1));
            else if (OperatingSystem.IsMacOS())
                listener.Server.SetRawSocketOption(0xffff, 4, BitConverter.GetBytes(1));
            listener.Start();
            return new RoomHub(listener);
        }

        public int MemberCount { get { lock (_lock) return _members.Count; } }

        public void BeginAccepting() { new Thread(AcceptLoop) { IsBackground = true, Name = "room hub" }.Start(); }

        public HubMember AddMember(Action<byte[]> deliver)
        {
            lock (_lock)
            {
                var m = new HubMember { Id = "p_" + (++_memberCount), Deliver = deliver };
                _members.Add(m);
                return m;
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                tcp.NoDelay = true;
                NetworkStream stream = tcp.GetStream();
                HubMember member;
                lock (_lock)
                {
                    if (_stopped) { tcp.Close(); return; }
                    _connections.Add(tcp);
                    member = AddMember(p =>
                    {
                        lock (stream)
                        {
                            try { RoomWire.WriteFrame(stream, p); }
                            catch (Exception) { tcp.Close(); }
                        }
                    });
                }
                RoomWire.ReadLoop("room hub " + member.Id, stream, p => Handle(member, p), () =>
                {
                    tcp.Close();
                    lock (_lock)
                    {
                        _connections.Remove(tcp);
                        if (_stopped) return;
                        Detach(member);
                        _members.Remove(member);
                    }
                });
            }
        }

        private static byte[] Failed(int request, string reason)
        {
            return RoomWire.Make(RoomFrame.Connected, request, false, new string[0], reason);
        }

        public void Handle(HubMember m, byte[] payload)
        {
            var r = new BinaryReader(new MemoryStream(payload));
            var kind = (RoomFrame)r.ReadByte();
            lock (_lock)
            {
                if (_stopped) return;
                if (kind == RoomFrame.Quick || kind == RoomFrame.Invite || kind == RoomFrame.Accept || kind == RoomFrame.Leave)
                {
                    if (kind != RoomFrame.Leave) m.Request = r.ReadInt32();
                    Detach(m);
                }
                switch (kind)
                {
                    case RoomFrame.Hello:
                        m.Name = r.ReadString();
                        m.Deliver(RoomWire.Make(RoomFrame.Welcome, m.Id));
                        break;
                    case RoomFrame.Quick:
                        m.Deliver(RoomWire.Make(RoomFrame.Progress, m.Request, 20f));
                        if (_quick.Count == 0) { _quick.Add(m); break; }
                        HubMember waiting = _quick[0];
                        _quick.RemoveAt(0);
                        Pair(waiting, m);
                        break;
                    case RoomFrame.Invite:
                        HubMember target = _members.FirstOrDefault(x => x != m);
                        if (target == null) { m.Deliver(Failed(m.Request, "no other copy to invite")); break; }
                        m.Invitation = "inv_" + (++_invitationCount);
                        m.Deliver(RoomWire.Make(RoomFrame.Progress, m.Request, 20f));
                        target.Deliver(RoomWire.Make(RoomFrame.Invited, m.Invitation, m.Id, m.Name));
                        break;
                    case RoomFrame.Accept:
                        string id = r.ReadString();
                        HubMember inviter = _members.FirstOrDefault(x => x != m && x.Invitation == id);
                        if (inviter == null) { m.Deliver(Failed(m.Request, "invitation " + id + " is no longer open")); break; }
                        inviter.Invitation = null;
                        Pair(inviter, m);
                        break;
                    case RoomFrame.Data:
                        bool reliable = r.ReadBoolean();
                        byte[] data = RoomWire.ReadBytes(r);
                        if (m.Peer != null) m.Peer.Deliver(RoomWire.Make(RoomFrame.Message, m.Id, reliable, data));
                        break;
                }
            }
        }

        private void Pair(HubMember a, HubMember b)
        {
            a.Peer = b;
            b.Peer = a;
            var list = new[] { a.Id, a.Name, b.Id, b.Name };
            foreach (HubMember x in new[] { a, b })
            {
                x.Deliver(RoomWire.Make(RoomFrame.Progress, x.Request, 50f));
                x.Deliver(RoomWire.Make(RoomFrame.Connected, x.Request, true, list, ""));
            }
        }

        /// <summary>Takes the member out of the quick queue, its open invitation and its room (telling the peer).</summary>
        private void Detach(HubMember m)
        {
            _quick.Remove(m);
            m.Invitation = null;
            HubMember peer = m.Peer;
            if (peer == null) return;
            m.Peer = null;
            peer.Peer = null;
            peer.Deliver(RoomWire.Make(RoomFrame.PeerLeft, m.Id));
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_stopped) return;
                _stopped = true;
                foreach (TcpClient c in _connections) c.Close();
                _connections.Clear();
                _members.Clear();
                _quick.Clear();
            }
            try { _listener.Stop(); }
            catch (Exception) { }
        }
    }
}
