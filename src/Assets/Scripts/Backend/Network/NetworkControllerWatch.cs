using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using PeldaRia.Trajectories;
using UnityEngine.Analytics;
using Client = MPCommon.Client;
using ClientState = MPCommon.ClientState;
using MPCommon;
using MPCommon.Messages;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Network
{
    /// <summary>
    /// Base controller that owns the Client and its reconnect timing. It also holds riderInfos,
    /// keyed by user id. Runtime data arriving before a rider's info is held in notMatchRuntimeData
    /// and replayed when the info comes.
    /// </summary>
    public class NetworkControllerWatch : IRouteClientWorker
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        private const int ReconnectIntervalInSec = 60;

        private readonly int routeId;
        private readonly Trajectory trajectory;
        private readonly SportProfile sport;

        private Client client;
        private long lastUsedMtuSize;
        private ClientState lastClientState;
        private bool alreadyFlagReceived;

        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugNetworkController;


        /// <summary>
        /// Received from client when disconnect or connect (called from another thread).
        /// </summary>
        public event Action<NetRider> RiderConnected;

        /// <summary>
        /// Received from client when disconnect or connect (called from another thread).
        /// </summary>
        public event Action<NetRider> RiderDisconnected;

        public event Action<ClientState> ClientConnectionStateChanged;

        public DateTime LastNetworkDisconnectTimestamp { get; private set; } = DateTime.MinValue;

        public bool DataReceived { get; private set; }

        private string EndPoint { get; }
        private string ClientAppId { get; }

        /// <summary>
        /// Time of the first info message; it is set once and never reset.
        /// </summary>
        protected DateTime infosUpdated = DateTime.MinValue;

        // Check disconnected informations data time.
        private DateTime lastDisconnectCheck = DateTime.UtcNow;

        protected virtual bool RemoveDisconnectedRiders => true;

        /// <summary>
        /// The latest runtime data per rider whose info has not arrived yet.
        /// </summary>
        private readonly Dictionary<int, RiderRuntimeData> notMatchRuntimeData = new Dictionary<int, RiderRuntimeData>();

        protected readonly Dictionary<int, NetRider> riderInfos = new Dictionary<int, NetRider>();

        // Use this to calculate the ping, because the protocol does not carry ping but carry the same information
        // for age and also very low.
        public uint ClientLatency
        {
            get
            {
                // Latency is 0 whenever the client is missing or not connected.
                if (client == null || client.State != ClientState.Connected)
                {
                    return 0;
                }

                return client.Latency;
            }
        }

        protected bool NeedAppUpdateOrBanned { get; private set; }

        private DateTime lastConnectionAttempt = DateTime.MinValue;

        public NetworkControllerWatch(Trajectory trajectory, int routeId, SportProfile sport, string endPoint, string clientAppId)
        {
            this.trajectory = trajectory;
            this.routeId = routeId;
            this.sport = sport;
            this.EndPoint = endPoint;
            this.ClientAppId = clientAppId;
            // This period object is shared with every NetRider created here.
            this.RuntimeDataUpdatePeriod = new NetworkRuntimeDataUpdatePeriod();
        }

        private void StartClient()
        {
            // At most one client exists at a time, and an empty endpoint disables networking.
            if (client != null || string.IsNullOrEmpty(EndPoint))
            {
                return;
            }

            // At most one attempt every 60 seconds. A negative elapsed time, from the clock moving
            // back, allows an immediate attempt, and so does lastConnectionAttempt at MinValue.
            double secondsSinceLastDisconnect = DateTime.UtcNow.Subtract(lastConnectionAttempt).TotalSeconds;
            
            if (secondsSinceLastDisconnect >= 0 && secondsSinceLastDisconnect < ReconnectIntervalInSec)
            {
                return;
            }
            lastConnectionAttempt = DateTime.UtcNow;
            // The MTU is reset so that the first runtime data message recalculates the period.
            lastUsedMtuSize = 0;
            client = new Client(ClientAppId, this);
            client.StateChanged += Client_StateChanged;
            client.Start(EndPoint);
        }

        public void EndClient()
        {
            DataReceived = false;

            if (client != null)
            {
                client.StateChanged -= Client_StateChanged;
                client.Stop();
                client = null;
            }
        }

        private void Client_StateChanged(object sender, ClientState e)
        {
            // A repeated state is ignored.
            if (lastClientState == e)
            {
                return;
            }

            lastClientState = e;

            switch (e)
            {
                case ClientState.Connecting:
                    ClientConnectionStateChanged?.Invoke(e);
                    break;

                case ClientState.Connected:
                    LastNetworkDisconnectTimestamp = DateTime.MinValue;
                    ClientConnectionStateChanged?.Invoke(e);
                    break;

                case ClientState.ServerRefusedOldClient:
                    // ShouldClientStart stays false from here on, so the client is never
                    // restarted.
                    this.NeedAppUpdateOrBanned = true;
                    ClientConnectionStateChanged?.Invoke(e);
                    UnityEngine.Analytics.Analytics.CustomEvent("MultiplayerOldVersion");
                    EndClient();
                    break;

                case ClientState.Banned:
                    this.NeedAppUpdateOrBanned = true;
                    ClientConnectionStateChanged?.Invoke(e);
                    UnityEngine.Analytics.Analytics.CustomEvent("MultiplayerRoomBan");
                    EndClient();
                    break;

                case ClientState.ServerRefusedRiderAlreadyConnected:
                    // Only the second refusal is reported. The first sets lastConnectionAttempt 55
                    // seconds in the past, so a retry comes about 5 seconds later (60 - 55). The
                    // flag is never reset.
                    if (alreadyFlagReceived)
                    {
                        ClientConnectionStateChanged?.Invoke(e);
                        UnityEngine.Analytics.Analytics.CustomEvent("MultiplayerRiderAlreadyConnected");
                    }
                    else
                    {
                        // Second letter occurs when the rider has a remnant connection on server and
                        // then he could reconnect ~ 5 sec , because the first retry will fail!
                        // NOTE: because the network controller cannot distinguish between logout/login or retry
                        // to connect, should be a better way to handle the case THEN use this.

                        // Allow retry on a2 send.
                        alreadyFlagReceived = true;
                        // Connect after 5 sec on next Update call.
                        lastConnectionAttempt = DateTime.UtcNow.Subtract(TimeSpan.FromSeconds(ReconnectIntervalInSec - 5));
                    }
                    EndClient();
                    break;

                case ClientState.DisconnectedByClient:
                    ClientConnectionStateChanged?.Invoke(e);
                    // MinValue allows a reconnect on the next Update.
                    lastConnectionAttempt = DateTime.MinValue;
                    EndClient();
                    break;

                case ClientState.DisconnectedByNetwork:
                    ClientConnectionStateChanged?.Invoke(e);
                    // Kept until a Connected state clears it.
                    LastNetworkDisconnectTimestamp = DateTime.UtcNow;
                    lastConnectionAttempt = DateTime.MinValue;
                    EndClient();
                    break;
            }
        }

        protected virtual bool ShouldClientStart()
        {
            return !NeedAppUpdateOrBanned;
        }

        public virtual void Update()
        {
            // The sweep runs before connection handling, even while there is no client.
            RemoveInactiveUsers();

            if (client == null)
            {
                // Connect when client not null and this controller should start.
                if (!ShouldClientStart())
                {
                    return;
                }
                StartClient();
            }
            else
            {
                // When client state is running remove it when should not.
                if (!ShouldClientStart())
                {
                    // The client is started again when ShouldClientStart turns true, still subject
                    // to the 60 second interval.
                    EndClient();
                }
                else
                {
                    client.Poll();
                }
            }
        }

        /// <summary>
        /// Remove by last update the rider if not receive nothing from long time.
        /// </summary>
        private void RemoveInactiveUsers()
        {
            if (!RemoveDisconnectedRiders)
            {
                return;
            }

            double secondsSinceLastCheck = DateTime.UtcNow.Subtract(lastDisconnectCheck).TotalSeconds;
            
            // The sweep runs every 5 seconds, or at once if the clock moved back.
            if (secondsSinceLastCheck < 0 || secondsSinceLastCheck > 5)
            {
                lastDisconnectCheck = DateTime.UtcNow;

                // Copy the values because RiderConnected event could modify it
                NetRider[] riders = riderInfos.Values.ToArray();
                bool hasRemoved = false;
                // For example, a low rate period of 2 seconds drops riders silent for over 60
                // seconds; 4 seconds or more hits the 120 second cap.
                foreach (var value in riders)
                {
                    // 30 times the low rate period, at most 120 seconds
                    if (value.TimeSinceLastNetworkUpdate.TotalSeconds > Math.Min(RuntimeDataUpdatePeriod.LowRatePeriod * 30, 120d))
                    {
                        OnRiderDisconnected(value);
                        riderInfos.Remove(value.UserId);
                        hasRemoved = true;
                    }
                }

                if (hasRemoved)
                {
                    // The period depends on the rider count, so removing riders recalculates it.
                    UpdateNetworkPeriod();
                }
            }
        }

        #region Network tracking and routing

        /// <summary>
        /// The room id.
        /// </summary>
        public virtual RoomId RoomId => new RoomId(RideKind.Route, routeId);

        public virtual void FillRidersInfo(RidersInfoMessage msg)
        {
        }

        public virtual void FillRidersRuntimeData(RidersRuntimeDataMessage msg)
        {
            // Do nothing, virtual method
        }

        /// <summary>
        /// Add or update rider added by info first.
        /// </summary>
        /// <param name="info"></param>
        /// <returns>Return if was add the rider.</returns>
        protected virtual NetRider AddOrUpdateRiderInfo(RiderInfo info)
        {
            NetRider rider;
            // An existing rider is updated in place. A new rider changes the count, so the period
            // is recalculated.
            if (riderInfos.ContainsKey(info.Id))
            {
                rider = riderInfos[info.Id];
            }
            else
            {
                riderInfos.Add(info.Id, rider = new NetRider(info.Id, trajectory, sport, RuntimeDataUpdatePeriod));
                UpdateNetworkPeriod();
            }

            UpdateNetRiderWithNetworkInfo(rider, info);

            // If data are coming before info, we use this method to 
            // inform it that the info has arrived.
            if (notMatchRuntimeData.ContainsKey(info.Id))
            {
                // Data held from before the info arrived is replayed; its return value is ignored.
                UpdateDataForNetRider(rider, notMatchRuntimeData[info.Id]);
                notMatchRuntimeData.Remove(info.Id);
            }

            return rider;
        }
        
        protected virtual void UpdateNetRiderWithNetworkInfo(NetRider rider, RiderInfo info)
        {
            rider.UpdateWithNetworkInfo(info, false);
        }

        /// <summary>
        /// Called from client
        /// </summary>
        /// <param name="msg"></param>
        public virtual void UpdateRidersInfo(RidersInfoMessage msg)
        {
            DataReceived = true;
            // Only the first info message sets the timestamp.
            if (infosUpdated == DateTime.MinValue)
            {
                infosUpdated = DateTime.UtcNow;
            }

            foreach (var info in msg.Riders)
            {
                this.AddOrUpdateRiderInfo(info);
            }
        }

        protected virtual void UpdateNetRiderWithData(NetRider netRider, RiderRuntimeData data)
        {
            // Update the net riders.
            netRider.UpdateWithNetworkData(data);
        }

        protected virtual bool ShouldAddNetRiderByData(RiderRuntimeData firstRuntimeData)
        {
            return firstRuntimeData.Status != RiderStatus.Disconnected;
        }

        protected virtual bool UpdateDataForNetRider(NetRider netRider, RiderRuntimeData data)
        {
            // Request info for unknown user informations, can be updated later.
            if (netRider == null)
            {
                // For an unknown rider, true tells the caller to keep the data and request the
                // info. Disconnected riders are not added.
                return ShouldAddNetRiderByData(data);
            }

            // Removed / Add connection
            if (data.Status == RiderStatus.Disconnected && RemoveDisconnectedRiders)
            {
                // Just remove the netRider
                if (riderInfos.ContainsKey(netRider.UserId)) // can has been removed by other call.
                {
                    // This update require network re-period.
                    NetRider rider = riderInfos[netRider.UserId];
                    OnRiderDisconnected(netRider);
                    riderInfos.Remove(rider.UserId);
                    UpdateNetworkPeriod();
                }
            }
            else
            {
                // The state is read before the update, so RiderConnected fires only once, on the
                // first data.
                bool lastConnectionState = netRider.ReceivedRuntimeData;

                UpdateNetRiderWithData(netRider, data);

                // Riders connected changed.
                if (!lastConnectionState)
                {
                    OnRiderConnected(netRider);
                }
            }
            // False means no info request is needed.
            return false;
        }

        protected void OnRiderConnected(NetRider rider)
        {
            RiderConnected?.Invoke(rider);
        }

        protected void OnRiderDisconnected(NetRider rider)
        {
            RiderDisconnected?.Invoke(rider);
        }

        /// <summary>
        /// Update riders called from client thread.
        /// </summary>
        /// <param name="msg"></param>
        public virtual void UpdateRidersRuntimeData(RidersRuntimeDataMessage msg, RidersInfoRequestMessage infoRequestMsg)
        {
            DataReceived = true;

            if (Debug)
            {
                log.Debug("Runtime data received: [" + String.Join(",",
                    msg.RidersData.Select(data => data.Id)) + "]");
            }

            foreach (var data in msg.RidersData)
            {
                // When UpdateDataForNetRider returns true, the latest data is kept per rider and
                // the rider's info is requested.
                NetRider netRider = null;
                if (riderInfos.ContainsKey(data.Id))
                {
                    netRider = riderInfos[data.Id];
                }

                if (UpdateDataForNetRider(netRider, data))
                {
                    // Remove rider if has new rider info or finished splits 
                    // maybe should not be removed because results use it at other time.
                    notMatchRuntimeData[data.Id] = data;

                    // Request info for the current user
                    infoRequestMsg.AddRiderId(data.Id);
                }
            }

            // Update needed for period only if mtu size has changed.
            if (client != null && lastUsedMtuSize != client.MtuSize)
            {
                UpdateNetworkPeriod();
                lastUsedMtuSize = client.MtuSize;
            }
        }

        private void UpdateNetworkPeriod()
        {
            // Skipped until the client reports an MTU above 0.
            if (client != null && client.MtuSize > 0)
            {
                RuntimeDataUpdatePeriod.UpdateLowRatePeriod(client.MtuSize,riderInfos.Count);
            }
        }

        #endregion

        #region network updates management

        private NetworkRuntimeDataUpdatePeriod RuntimeDataUpdatePeriod { get; }

        #endregion
    }
}
