// Stand-in for the Sydenor multiplayer server (the game server that MPCommon.Client joins over LiteNetLib, UDP on
// 127.0.0.1). It accepts a connection request of the client's application (application id string, protocol version
// byte, room: kind byte + id int) and refuses one older than RequiredProtocolVersion with the reason byte 1 (old client).
// It keeps one room a route, online race or group ride and hands each rider's info, runtime data and split results
// to the other riders of the room (in an online race or group ride room, the runtime data to the sender too): the info of the riders already there to a newcomer, the info asked by id, the
// results of a split asked by index, and a rider who leaves as runtime data with the status Disconnected. A room ends
// when its last rider leaves.
// Stop and Restart take it off the network and back.
using System;
using System.Collections.Generic;
using System.Linq;
using LiteNetLib;
using LiteNetLib.Utils;

namespace Sydenor.Server
{
    public sealed class MultiplayerServer
    {
        // The protocol of src/MPCommon (Client, Messages).
        const byte ReasonOldClient = 1;
        const byte RidersInfo = 1, RidersRuntimeData = 2, RidersInfoRequest = 3, SplitResults = 4, SplitResultsRequest = 5;
        const int RuntimeDataSize = 18;
        const byte StatusDisconnected = 4;
        public const byte KindRoute = 0, KindOnlineRace = 1;

        sealed class Room
        {
            public byte Kind;
            public readonly Dictionary<int, byte[]> Infos = new Dictionary<int, byte[]>();
            public readonly Dictionary<int, byte[]> RuntimeData = new Dictionary<int, byte[]>();
            public readonly Dictionary<short, Dictionary<int, uint>> Splits = new Dictionary<short, Dictionary<int, uint>>();
            public readonly Dictionary<NetPeer, HashSet<int>> Peers = new Dictionary<NetPeer, HashSet<int>>();
        }

        readonly Dictionary<(byte, int), Room> rooms = new Dictionary<(byte, int), Room>();
        readonly Dictionary<NetPeer, Room> roomOfPeer = new Dictionary<NetPeer, Room>();
        NetManager manager;

        public int Port { get; }

        /// <summary>The server as the API gateway's /multiplayer/server gives it: "127.0.0.1:port".</summary>
        public string Address => "127.0.0.1:" + Port;

        /// <summary>The oldest protocol version that the server accepts (the client's is 1).</summary>
        public byte RequiredProtocolVersion { get; set; } = 1;

        MultiplayerServer(int port)
        {
            Port = port;
        }

        /// <summary>Starts serving on UDP 127.0.0.1:<paramref name="port"/>.</summary>
        public static MultiplayerServer Start(int port)
        {
            var server = new MultiplayerServer(port);
            server.Restart();
            return server;
        }

        public void Stop()
        {
            lock (rooms)
            {
                manager?.Stop(true);
                manager = null;
                rooms.Clear();
                roomOfPeer.Clear();
            }
        }

        /// <summary>Serves again on the same port after <see cref="Stop"/>.</summary>
        public void Restart()
        {
            lock (rooms)
            {
                if (manager != null) return;
                var listener = new EventBasedNetListener();
                listener.ConnectionRequestEvent += OnConnectionRequest;
                listener.PeerConnectedEvent += OnPeerConnected;
                listener.PeerDisconnectedEvent += OnPeerDisconnected;
                listener.NetworkReceiveEvent += OnReceive;
                manager = new NetManager(listener) { UnsyncedEvents = true, DisconnectTimeout = 5000 };
                manager.Start(System.Net.IPAddress.Loopback, System.Net.IPAddress.IPv6Loopback, Port);
            }
        }

        /// <summary>The riders in the room of a route, an online race or a group ride.</summary>
        public int RidersIn(byte kind, int id)
        {
            lock (rooms) return rooms.TryGetValue((kind, id), out var room) ? room.Peers.Values.Sum(ids => ids.Count) : 0;
        }

        void OnConnectionRequest(ConnectionRequest request)
        {
            lock (rooms)
            {
                var data = request.Data;
                if (!data.TryGetString(out _) || !data.TryGetByte(out byte version) || !data.TryGetByte(out byte kind) || !data.TryGetInt(out int id))
                {
                    request.Reject();
                    return;
                }
                if (version < RequiredProtocolVersion)
                {
                    request.Reject(new[] { ReasonOldClient });
                    return;
                }
                var peer = request.Accept();
                if (!rooms.TryGetValue((kind, id), out var room)) rooms[(kind, id)] = room = new Room { Kind = kind };
                room.Peers[peer] = new HashSet<int>();
                roomOfPeer[peer] = room;
            }
        }

        // A newcomer gets the info of the riders already in the room.
        void OnPeerConnected(NetPeer peer)
        {
            lock (rooms)
            {
                if (roomOfPeer.TryGetValue(peer, out var room) && room.Infos.Count > 0)
                    peer.Send(Message(RidersInfo, room.Infos.Values), DeliveryMethod.ReliableOrdered);
            }
        }

        // The riders of a peer that leaves are sent to the others as disconnected.
        void OnPeerDisconnected(NetPeer peer, DisconnectInfo info)
        {
            lock (rooms)
            {
                if (!roomOfPeer.Remove(peer, out var room)) return;
                var ids = room.Peers[peer];
                room.Peers.Remove(peer);
                var gone = new List<byte[]>();
                foreach (int riderId in ids)
                {
                    if (room.RuntimeData.Remove(riderId, out var data))
                    {
                        data[RuntimeDataSize - 1] = StatusDisconnected;
                        gone.Add(data);
                    }
                    room.Infos.Remove(riderId);
                }
                if (gone.Count > 0) SendToOthers(room, peer, Message(RidersRuntimeData, gone), DeliveryMethod.ReliableOrdered);
                if (room.Peers.Count == 0) rooms.Remove(rooms.First(kv => kv.Value == room).Key); // the room ends, its results with it
            }
        }

        void OnReceive(NetPeer peer, NetPacketReader reader, byte channel, DeliveryMethod method)
        {
            lock (rooms)
            {
                if (!roomOfPeer.TryGetValue(peer, out var room) || reader.AvailableBytes == 0)
                {
                    reader.Recycle();
                    return;
                }
                byte type = reader.GetByte();
                switch (type)
                {
                    case RidersInfo:
                    {
                        var infos = new List<byte[]>();
                        int count = reader.GetByte();
                        for (int i = 0; i < count; i++)
                        {
                            int start = reader.Position;
                            int riderId = SkipRiderInfo(reader);
                            var bytes = reader.RawData.Skip(start).Take(reader.Position - start).ToArray();
                            room.Infos[riderId] = bytes;
                            room.Peers[peer].Add(riderId);
                            infos.Add(bytes);
                        }
                        SendToOthers(room, peer, Message(RidersInfo, infos), DeliveryMethod.ReliableOrdered);
                        break;
                    }
                    case RidersRuntimeData:
                    {
                        var items = new List<byte[]>();
                        int count = reader.GetByte();
                        for (int i = 0; i < count; i++)
                        {
                            var bytes = new byte[RuntimeDataSize];
                            reader.GetBytes(bytes, RuntimeDataSize);
                            int riderId = BitConverter.ToInt32(bytes, 0);
                            room.RuntimeData[riderId] = bytes;
                            room.Peers[peer].Add(riderId);
                            items.Add(bytes);
                        }
                        // in an online race or a group ride the rider gets its own data back too: the client's race
                        // logic waits for the server's data to start and for its finish to be confirmed
                        var message = Message(RidersRuntimeData, items);
                        if (room.Kind == KindRoute) SendToOthers(room, peer, message, DeliveryMethod.Unreliable);
                        else foreach (var other in room.Peers.Keys) other.Send(message, DeliveryMethod.Unreliable);
                        break;
                    }
                    case RidersInfoRequest:
                    {
                        int count = reader.GetByte();
                        var infos = new List<byte[]>();
                        for (int i = 0; i < count; i++)
                            if (room.Infos.TryGetValue(reader.GetInt(), out var bytes)) infos.Add(bytes);
                        if (infos.Count > 0) peer.Send(Message(RidersInfo, infos), DeliveryMethod.ReliableOrdered);
                        break;
                    }
                    case SplitResults:
                    {
                        short index = reader.GetShort();
                        if (!room.Splits.TryGetValue(index, out var results)) room.Splits[index] = results = new Dictionary<int, uint>();
                        int count = reader.GetByte();
                        for (int i = 0; i < count; i++)
                        {
                            int riderId = reader.GetInt();
                            results[riderId] = reader.GetUInt();
                        }
                        SendToOthers(room, peer, SplitMessage(index, results), DeliveryMethod.ReliableOrdered);
                        break;
                    }
                    case SplitResultsRequest:
                    {
                        short index = reader.GetShort();
                        if (room.Splits.TryGetValue(index, out var results)) peer.Send(SplitMessage(index, results), DeliveryMethod.ReliableOrdered);
                        break;
                    }
                }
                reader.Recycle();
            }
        }

        // Reads a RiderInfo (MPCommon.Messages.RiderInfo.Serialize) and gives its id.
        static int SkipRiderInfo(NetDataReader reader)
        {
            int id = reader.GetInt();
            reader.GetString(); reader.GetString(); reader.GetString(); // username, first and last name
            reader.GetBool(); reader.GetByte(); // race, gender
            reader.SkipBytes(6); // colour, skin colour
            reader.GetUShort(); reader.GetByte(); reader.GetFloat(); reader.GetFloat(); // jersey, bike, weight, FTP
            reader.GetString(); reader.GetString(); reader.GetString(); // avatar, country, team
            return id;
        }

        static NetDataWriter Message(byte type, IEnumerable<byte[]> items)
        {
            var list = items.ToList();
            var writer = new NetDataWriter();
            writer.Put(type);
            writer.Put((byte)list.Count);
            foreach (var item in list) writer.Put(item);
            return writer;
        }

        static NetDataWriter SplitMessage(short index, Dictionary<int, uint> results)
        {
            var writer = new NetDataWriter();
            writer.Put(SplitResults);
            writer.Put(index);
            writer.Put((byte)results.Count);
            foreach (var kv in results.OrderBy(kv => kv.Value))
            {
                writer.Put(kv.Key);
                writer.Put(kv.Value);
            }
            return writer;
        }

        static void SendToOthers(Room room, NetPeer from, NetDataWriter message, DeliveryMethod method)
        {
            foreach (var peer in room.Peers.Keys.Where(p => p != from)) peer.Send(message, method);
        }
    }
}
