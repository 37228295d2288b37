// Stand-in for the GameSparks SDK's real-time API GameSparks.RT (no GameSparks server here, so no session ever connects): the names the game uses.
using System;
using System.Collections.Generic;
using System.IO;

namespace GameSparks.RT
{
	public class GameSparksRT
	{
		public static RTSessionBuilder SessionBuilder()
		{
			return new RTSessionBuilder();
		}

		public enum DeliveryIntent
		{
			RELIABLE,
			UNRELIABLE,
		}
	}

	public interface IRTSession
	{
		List<int> ActivePeers { get; }
		void Start();
		int SendBytes(int opCode, GameSparksRT.DeliveryIntent intent, ArraySegment<byte> payload, params int[] targetPlayers);
		void Stop();
	}

	public interface IRTSessionListener
	{
		void OnPlayerConnect(int peerId);
		void OnPlayerDisconnect(int peerId);
		void OnReady(bool ready);
		void OnPacket(RTPacket packet);
	}

	public class RTPacket
	{
		public RTPacket(int opCode, int sender, Stream stream, int streamLength)
		{
			OpCode = opCode;
			Sender = sender;
			Stream = stream;
			StreamLength = streamLength;
		}

		public int OpCode { get; private set; }
		public int Sender { get; private set; }
		public Stream Stream { get; private set; }
		public int StreamLength { get; private set; }
	}
}
