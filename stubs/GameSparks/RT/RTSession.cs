// Stand-in for the GameSparks SDK's real-time session (RTSessionBuilder, the IRTSession it builds): no server here, so a session never connects and what it sends goes nowhere.
using System;
using System.Collections.Generic;
using System.IO;

namespace GameSparks.RT
{
	public class RTSessionBuilder
	{
		private IRTSessionListener Listener;

		public RTSessionBuilder SetHost(string host) { return this; }
		public RTSessionBuilder SetPort(int port) { return this; }
		public RTSessionBuilder SetConnectToken(string connectToken) { return this; }
		public RTSessionBuilder SetListener(IRTSessionListener listener) { Listener = listener; return this; }

		public IRTSession Build()
		{
			return new RTSession(Listener);
		}
	}

	public class RTSession : IRTSession
	{
		// A test may play the server (the game never sets this): Start() hands it the session, which it may Connect; a connected session keeps what it sends in Sent.
		public static Action<RTSession> TestServer;

		public readonly List<RTPacket> Sent = new List<RTPacket>();
		private readonly IRTSessionListener Listener;

		public RTSession(IRTSessionListener listener)
		{
			Listener = listener;
			ActivePeers = new List<int>();
		}

		public int? PeerId { get; private set; }
		public List<int> ActivePeers { get; private set; }

		public void Start()
		{
			if (TestServer != null)
				TestServer(this);
		}

		public void Stop()
		{
			bool wasConnected = PeerId != null;
			PeerId = null;
			ActivePeers.Clear();
			if (wasConnected)
				Listener.OnReady(false);
		}

		// The test server's side: we are peerId among these peers, and the session is ready.
		public void Connect(int peerId, params int[] peers)
		{
			PeerId = peerId;
			foreach (int peer in peers)
			{
				ActivePeers.Add(peer);
				Listener.OnPlayerConnect(peer);
			}
			Listener.OnReady(true);
		}

		public int SendBytes(int opCode, GameSparksRT.DeliveryIntent intent, ArraySegment<byte> payload, params int[] targetPlayers)
		{
			if (PeerId == null)
				return 0;
			Sent.Add(new RTPacket(opCode, PeerId.Value, new MemoryStream(payload.ToArray()), payload.Count));
			return payload.Count;
		}
	}
}
