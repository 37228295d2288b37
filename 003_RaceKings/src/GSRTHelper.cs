/*
 * Helpers for GameSparks real-time messages. One reads a series of fixed-size fields from a stream
 * into a buffer and checks each one fits and is read in full. The other sends the leading bytes of
 * a buffer as a reliable message, using the sum of the field sizes as the length.
 */
using GameSparks.RT;
using System;
using System.IO;
using UnityEngine;

public static class GSRTHelper
{
    public static bool ReadBytesFromStreamAndValidate(byte[] ReadBytes, uint[] commandSizes, Stream stream, int length)
    {
        try
        {
            int offset = 0;
            // Clearing first means that after an early false return, the bytes beyond the fields
            // already read are zero.
            Array.Clear(ReadBytes, 0, ReadBytes.Length);
            foreach (uint data in commandSizes)
            {
                int size = (int)data;
                // The limit is the length argument, not the buffer's size. For example, sizes {4,
                // 8} with length 10 fail on the second field, because 4 + 8 > 10.
                if (offset + size > length)
                {
                    Debug.LogError("offset {0} + size {1} > length {2}", offset, size, length);
                    return false;
                }

                int bytesRead = stream.Read(ReadBytes, offset, size);
                if (bytesRead != size)
                {
                    Debug.LogError("Read {0} bytes from the stream but we're expecting to read {1} bites", bytesRead, size);
                    return false;
                }

                offset += size;
            }
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError("GSRTHelper.ReadBytesFromStreamAndValidate() threw exception: {0}", e);
            return false;
        }
    }

    public static void SendCustomGSRTMessage(Topic topic, byte[] writeBytes, int command, string readable, uint[] dataSizes)
    {
        IRTSession rTSession = NetworkManager.RTSession();
        if (rTSession == null)
        {
            Debug.LogError<Topic>(Topic.MULTIPLAYER_CRITICAL, "The IRTSession is null when attempting to send {0} GSRT message", readable);
            return;
        }
        else if(NetworkManager.NumRTPeers() != 2)
        {
            // A peer count other than two is only logged, and the send still goes ahead.
            Debug.LogError(Topic.MULTIPLAYER_CRITICAL, "We are trying to send a GSRT message: {0}, to our peers, but there are {1} peers in the session. We expect 2!", readable, NetworkManager.NumRTPeers());
        }

        int byteSize = 0;
        for (int i = 0; i < dataSizes.Length; i++)
        {
            byteSize += unchecked((int)dataSizes[i]);
        }

        // When writeBytes is null, a single zero byte is sent instead.
        ArraySegment<byte> arraySegment = new ArraySegment<byte>(new byte[1]);
        if (writeBytes != null)
        {
            // For example, sizes {4, 4} send the first 8 bytes of writeBytes.
            arraySegment = new ArraySegment<byte>(writeBytes, 0, byteSize);
        }

        rTSession.SendBytes(command, GameSparksRT.DeliveryIntent.RELIABLE, arraySegment, null);
    }
}
