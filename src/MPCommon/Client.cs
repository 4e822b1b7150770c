/*
 * Keeps one LiteNetLib connection and turns network events into ClientState changes. Start sends
 * the handshake, the listener callbacks set the peer and the state, and Poll dispatches events and
 * then does the periodic sends. The peer field is the shared state: only OnPeerConnected sets it,
 * and a disconnect or Stop clears it. Every send path first checks the peer or the Connected
 * state. Call Start once, then Poll regularly, then Stop.
 */
using System;
using System.Net.Sockets;
using LiteNetLib;
using LiteNetLib.Utils;
using MPCommon.Messages;

namespace MPCommon
{
    /// <summary>
    /// Client of the multiplayer server (LiteNetLib over UDP). It joins the room of its worker and, while connected,
    /// sends the worker's riders (info once, runtime data every second, split results and split requests when the
    /// worker has some) and hands the received messages to the worker. Everything, the worker's calls included,
    /// runs in <see cref="Poll"/> on the caller's thread.
    /// <para>
    /// Connection request data: application id (string), <see cref="ProtocolVersion"/> (byte), room (<see cref="RoomId"/>:
    /// kind byte, id int). The server refuses or ends a connection with one byte of reason in the data:
    /// <see cref="ReasonOldClient"/>, <see cref="ReasonBanned"/> or <see cref="ReasonRiderAlreadyConnected"/>.
    /// Messages: see <see cref="MessageType"/>.
    /// </para>
    /// </summary>
    public class Client
    {
        public const byte ProtocolVersion = 1;

        public const byte ReasonOldClient = 1;
        public const byte ReasonBanned = 2;
        public const byte ReasonRiderAlreadyConnected = 3;

        /// <summary>
        /// Runtime data goes out at most once per period. The period is only checked inside Poll,
        /// so the real rate also depends on how often Poll runs.
        /// </summary>
        private static readonly TimeSpan RuntimeDataPeriod = TimeSpan.FromSeconds(1);

        private readonly string appId;
        private readonly IRouteClientWorker worker;
        private readonly IOnlineRaceClientWorker onlineRaceWorker;
        private readonly NetManager manager;
        /// <summary>
        /// Reused for every outgoing message; Send resets it before each use.
        /// </summary>
        private readonly NetDataWriter writer = new NetDataWriter();

        private NetPeer peer;
        private bool ridersInfoSent;
        /// <summary>
        /// MinValue makes the first Poll after connecting send runtime data at once.
        /// </summary>
        private DateTime lastRuntimeDataSent = DateTime.MinValue;

        /// <summary>
        /// Raised on every change of <see cref="State"/>.
        /// </summary>
        public event EventHandler<ClientState> StateChanged;

        /// <summary>
        /// Starts as disconnected by the client. SetState raises StateChanged only on an actual
        /// change.
        /// </summary>
        public ClientState State { get; private set; } = ClientState.DisconnectedByClient;

        /// <summary>
        /// One-way latency to the server in milliseconds.
        /// </summary>
        public uint Latency => peer == null ? 0 : (uint) Math.Max(peer.Ping, 0);

        /// <summary>
        /// Largest UDP payload of the connection, 0 when not connected.
        /// </summary>
        public int MtuSize => peer?.Mtu ?? 0;

        public Client(string appId, IRouteClientWorker worker)
        {
            this.appId = appId;
            this.worker = worker;
            // Null when the worker does not implement the online race interface. Split results are
            // then neither sent nor handled on receipt.
            this.onlineRaceWorker = worker as IOnlineRaceClientWorker;

            // With the manager's default settings these handlers run during PollEvents, on the
            // caller's thread.
            var listener = new EventBasedNetListener();
            listener.PeerConnectedEvent += OnPeerConnected;
            listener.PeerDisconnectedEvent += OnPeerDisconnected;
            listener.NetworkReceiveEvent += OnNetworkReceive;
            manager = new NetManager(listener);
        }

        /// <summary>
        /// Connects to the server at <paramref name="endPoint"/> ("host:port").
        /// </summary>
        public void Start(string endPoint)
        {
            // Splits at the last colon, so "srv:9050" gives host "srv" and port 9050. A missing
            // colon or a non-numeric port throws here, before the state changes.
            int separator = endPoint.LastIndexOf(':');
            string host = endPoint.Substring(0, separator);
            int port = int.Parse(endPoint.Substring(separator + 1));

            // Connecting is set before the attempt, so listeners see it even when the attempt
            // fails at once.
            SetState(ClientState.Connecting);

            // The server reads the handshake in this order: app id, protocol version, then the
            // room.
            var connectData = new NetDataWriter();
            connectData.Put(appId);
            connectData.Put(ProtocolVersion);
            worker.RoomId.Serialize(connectData);

            try
            {
                // A returned peer only means the attempt has started; Connected is set later by
                // OnPeerConnected.
                if (manager.Start() && manager.Connect(host, port, connectData) != null)
                {
                    return;
                }
            }
            catch (Exception e) when (e is SocketException || e is ArgumentException)
            {
            }

            // A failed start, a null peer, or a socket or argument error stops the manager and
            // reports a network disconnect.
            manager.Stop();
            SetState(ClientState.DisconnectedByNetwork);
        }

        /// <summary>
        /// Receives the pending messages and sends what is due.
        /// </summary>
        public void Poll()
        {
            // Queued events are dispatched first, so a connect or disconnect received now already
            // affects the checks below.
            manager.PollEvents();

            if (State != ClientState.Connected || peer == null)
            {
                return;
            }

            // Rider info goes out once per connection. The flag is set even when there were no
            // riders, so it is not asked for again until a reconnect.
            if (!ridersInfoSent)
            {
                var infoMsg = new RidersInfoMessage();
                worker.FillRidersInfo(infoMsg);
                if (infoMsg.Riders.Count > 0)
                {
                    Send(infoMsg.Serialize, DeliveryMethod.ReliableOrdered);
                }
                ridersInfoSent = true;
            }

            // Runtime data is sent unreliable, while info, split results and split requests are
            // sent reliable and ordered.
            if (DateTime.UtcNow - lastRuntimeDataSent >= RuntimeDataPeriod)
            {
                lastRuntimeDataSent = DateTime.UtcNow;
                var dataMsg = new RidersRuntimeDataMessage();
                worker.FillRidersRuntimeData(dataMsg);
                if (dataMsg.RidersData.Count > 0)
                {
                    Send(dataMsg.Serialize, DeliveryMethod.Unreliable);
                }
            }

            if (onlineRaceWorker != null)
            {
                var splitMsg = new SplitResultsMessage();
                onlineRaceWorker.FillSplitResults(splitMsg);
                if (splitMsg.Results.Count > 0)
                {
                    Send(splitMsg.Serialize, DeliveryMethod.ReliableOrdered);
                }

                // A negative index means no request. Otherwise the index is written as a short
                // after the message type byte.
                short requestedIndex = onlineRaceWorker.RequestSplitResults();
                if (requestedIndex >= 0)
                {
                    Send(w =>
                    {
                        w.Put((byte) MessageType.SplitResultsRequest);
                        w.Put(requestedIndex);
                    }, DeliveryMethod.ReliableOrdered);
                }
            }
        }

        /// <summary>
        /// Disconnects from the server.
        /// </summary>
        public void Stop()
        {
            // Stop(true) sends disconnect messages before stopping. The peer and the state are
            // then reset directly here.
            manager.Stop(true);
            peer = null;
            SetState(ClientState.DisconnectedByClient);
        }

        private void Send(Action<NetDataWriter> serialize, DeliveryMethod deliveryMethod)
        {
            // Reset clears the previous message, so each send carries only what serialize writes.
            // Callers must make sure peer is not null.
            writer.Reset();
            serialize(writer);
            peer.Send(writer, deliveryMethod);
        }

        private void SetState(ClientState state)
        {
            // Repeated states are dropped, so StateChanged fires once per real change.
            if (State == state)
            {
                return;
            }

            State = state;
            StateChanged?.Invoke(this, state);
        }

        private void OnPeerConnected(NetPeer connectedPeer)
        {
            peer = connectedPeer;
            // Reset on each connection, so after a reconnect rider info and runtime data are sent
            // again at once.
            ridersInfoSent = false;
            lastRuntimeDataSent = DateTime.MinValue;
            SetState(ClientState.Connected);
        }

        private void OnPeerDisconnected(NetPeer disconnectedPeer, DisconnectInfo info)
        {
            peer = null;

            // The first byte of the disconnect data, if there is one, is the server's reason; 0
            // means none was given.
            byte reason = 0;
            if (info.AdditionalData != null && info.AdditionalData.AvailableBytes > 0)
            {
                reason = info.AdditionalData.GetByte();
            }

            // A known server reason wins over the library's reason; any other value falls through
            // to the library's reason.
            switch (reason)
            {
                case ReasonOldClient:
                    SetState(ClientState.ServerRefusedOldClient);
                    return;
                case ReasonBanned:
                    SetState(ClientState.Banned);
                    return;
                case ReasonRiderAlreadyConnected:
                    SetState(ClientState.ServerRefusedRiderAlreadyConnected);
                    return;
            }

            switch (info.Reason)
            {
                case DisconnectReason.DisconnectPeerCalled:
                    SetState(ClientState.DisconnectedByClient);
                    break;
                // A rejection that carries no reason byte is treated as a refused old client.
                case DisconnectReason.ConnectionRejected:
                    SetState(ClientState.ServerRefusedOldClient);
                    break;
                default:
                    SetState(ClientState.DisconnectedByNetwork);
                    break;
            }
        }

        private void OnNetworkReceive(NetPeer fromPeer, NetPacketReader reader, byte channel, DeliveryMethod deliveryMethod)
        {
            // The first byte selects the message. Unknown types are skipped, as are split results
            // when there is no race worker, but the reader is still recycled.
            var type = (MessageType) reader.GetByte();
            switch (type)
            {
                case MessageType.RidersInfo:
                {
                    var msg = new RidersInfoMessage();
                    msg.Deserialize(reader);
                    worker.UpdateRidersInfo(msg);
                    break;
                }
                case MessageType.RidersRuntimeData:
                {
                    var msg = new RidersRuntimeDataMessage();
                    msg.Deserialize(reader);
                    // The worker may add rider ids to this request; SendInfoRequest sends it only
                    // when it holds any.
                    var infoRequestMsg = new RidersInfoRequestMessage();
                    worker.UpdateRidersRuntimeData(msg, infoRequestMsg);
                    SendInfoRequest(infoRequestMsg);
                    break;
                }
                case MessageType.SplitResults when onlineRaceWorker != null:
                {
                    var msg = new SplitResultsMessage();
                    msg.Deserialize(reader);
                    var infoRequestMsg = new RidersInfoRequestMessage();
                    onlineRaceWorker.UpdateSplitResults(msg, infoRequestMsg);
                    SendInfoRequest(infoRequestMsg);
                    break;
                }
            }

            // Returns the reader to the library's pool; the reader must not be used after this.
            reader.Recycle();
        }

        private void SendInfoRequest(RidersInfoRequestMessage msg)
        {
            // Skips empty requests, and sends nothing once the connection is gone.
            if (msg.RiderIds.Count > 0 && peer != null)
            {
                Send(msg.Serialize, DeliveryMethod.ReliableOrdered);
            }
        }
    }
}
