/*
 * Polls two CAN connections about once a second and turns the replies into connection health
 * values. On each tick of a one-second timer, each connection that is connected or in warning gets
 * one SDO upload for its next ping object, and that connection's stopwatch is restarted.
 * ReceivePing keeps only replies from the gateway node that match a ping object. It stops the
 * stopwatch, updates the ping min, max and average, and then reads the reply as either a CAN
 * status register or a bus load value. Both connections share state through the two-slot
 * _pingModel array and the ConnectionModel fields. SetupPing must run before any reply or
 * IsAnyPingObject call. Critical conditions are raised through CriticalConditionOccurred on a
 * thread-pool thread.
 */
using System;
using System.Timers;
using Serilog;
using VelbeFen.Communication;
using CanopenTunnel.Model;
using CanopenTunnel.Model.Enum;
using CanopenTunnel.Model.Util;
using System.Threading;
using CanopenTunnel.Controller.Helper;
using System.Runtime.CompilerServices;

namespace CanopenTunnel.Controller
{
    public class PingController
    {
        MainModel _mainModel;
        System.Timers.Timer _pingTimer;
        /// <summary>
        /// Holds two slots, with 0 for the primary connection and 1 for the secondary, in the same
        /// order that getConnectionIndex returns.
        /// </summary>
        PingModel[] _pingModel;
        /// <summary>
        /// When this is above zero, it is added to each bus load reading and the sum is capped at
        /// 100.
        /// </summary>
        UInt16 _busLoadOffset;
        /// <summary>
        /// Sets how many ticks pass between periodic bus load log entries. The value doubles after
        /// each entry.
        /// </summary>
        int _logInfoCounterValue;
        int _logInfoCurrentCounter;

        //*****************************************************************************************
        public PingController(MainModel mainModel)
        {
            _mainModel = mainModel;
        }

        //*****************************************************************************************
        public void SetupPing(ConnectionModel primaryConnModel, ConnectionModel secondaryConnModel)
        {
            // Each connection gets its own PingModel, so each has its own stopwatch and its own
            // sequence of ping objects.
            _pingModel = new PingModel[2];
            _pingModel[0] = new PingModel(primaryConnModel);
            _pingModel[1] = new PingModel(secondaryConnModel);

            // The first periodic log comes after 15 ticks, the next 30 ticks later, then 60, so
            // logs land at ticks 15, 45, 105 and so on.
            _logInfoCounterValue = 15;
            _logInfoCurrentCounter = 0;

            // Elapsed runs on a thread-pool thread, and AutoReset makes it repeat. Handlers for
            // consecutive ticks can overlap if one takes longer than a second.
            _pingTimer = new System.Timers.Timer(1000);
            _pingTimer.Elapsed += OnPingTimerElapsed;
            _pingTimer.AutoReset = true;
            _pingTimer.Start();

            // Clears bus load state so that the overload indicator and the peak build up from zero
            // for this session.
            primaryConnModel.BusLoad = 0;
            primaryConnModel.MaxBusLoad = 0;
            primaryConnModel.BusOverloadIndicator = 0;
            primaryConnModel.CriticalBusOverload = false;

            secondaryConnModel.BusLoad = 0;
            secondaryConnModel.MaxBusLoad = 0;
            secondaryConnModel.BusOverloadIndicator = 0;
            secondaryConnModel.CriticalBusOverload = false;
        }

        //*****************************************************************************************
        // This handler is called asynchronously when PingTimer ticks
        private void OnPingTimerElapsed(object sender, ElapsedEventArgs eventArgs)
        {
            // Counts ticks until the current log interval is reached, then doubles the interval
            // and starts counting again.
            _logInfoCurrentCounter++;
            if (_logInfoCounterValue <= _logInfoCurrentCounter)
            {
                _logInfoCounterValue *= 2;
                _logInfoCurrentCounter = 0;

                logBusLoad("PingController.OnPingTimerElapsed", _mainModel.PrimaryConnModel);
                logBusLoad("PingController.OnPingTimerElapsed", _mainModel.SecondaryConnModel);
            }

            SendPing(_mainModel.PrimaryConnModel);
            SendPing(_mainModel.SecondaryConnModel);
        }

        //*****************************************************************************************
        public void DisposePing()
        {
            // Clears the display and bus load fields of both connections. The ping statistics are
            // left alone, because ResetPing handles those.
            _mainModel.PrimaryConnModel.CanStatusMsg = "N/A";
            _mainModel.PrimaryConnModel.ProductCode = 0;
            _mainModel.PrimaryConnModel.BusLoad = 0;
            _mainModel.PrimaryConnModel.MaxBusLoad = 0;
            _mainModel.PrimaryConnModel.BusOverloadIndicator = 0;
            _mainModel.PrimaryConnModel.CriticalBusOverload = false;

            _mainModel.SecondaryConnModel.CanStatusMsg = "N/A";
            _mainModel.SecondaryConnModel.ProductCode = 0;
            _mainModel.SecondaryConnModel.BusLoad = 0;
            _mainModel.SecondaryConnModel.MaxBusLoad = 0;
            _mainModel.SecondaryConnModel.BusOverloadIndicator = 0;
            _mainModel.SecondaryConnModel.CriticalBusOverload = false;

            // The null check and the null assignment let DisposePing run again, or run before
            // SetupPing, without touching a timer that is gone.
            if (_pingTimer != null)
            {
                _pingTimer.Stop();
                _pingTimer.Dispose();
                _pingTimer = null;
            }
        }

        //*****************************************************************************************
        private int getConnectionIndex(ConnectionModel connModel)
        {
            // Maps a connection to its _pingModel slot. Any other Connection value throws, so
            // callers outside the Primary/Secondary guard can throw here.
            if (connModel.Connection == Connection.Primary)
                return 0;
            else if (connModel.Connection == Connection.Secondary)
                return 1;

            throw new System.ApplicationException("Invalid Connection!");
        }

        //*****************************************************************************************
        private void SendPing(ConnectionModel connModel)
        {
            // Note: Each Ping objects will be called in increments of 1s (OnPingTimerElapsed)
            //  This works well as long as a connection does not define too many different ping objects!
            if ((connModel.Connection == Connection.Primary) ||
                (connModel.Connection == Connection.Secondary))
            {
                // Connections that are not connected or in warning get no ping at all, so their
                // statistics stay frozen.
                if (connModel.ConnectedOrWarning)
                {
                    int connIndex = getConnectionIndex(connModel);
                    // Picks the next ping object before the lock. This happens even if the null
                    // check below then skips the send.
                    PingObject pingObject = _pingModel[connIndex].GetNextPingObject();
                    // Takes the same lock as other users of the CANopen object, so the send does
                    // not interleave with their traffic.
                    lock (connModel.CanOpenLockObject)
                    {
                        if (connModel.CanOpen != null && connModel.CanOpen.CanTransportProt != null)
                        {
                            // Restarts right before the send, so the elapsed time covers one
                            // request and its reply. There is one stopwatch per connection, so
                            // only the latest outstanding ping is timed.
                            _pingModel[connIndex].Stopwatch.Restart();
                            connModel.CanOpen.UnattendedSdoUl(connModel.GatewayNodeId, pingObject.Index, pingObject.Subindex);
                        }
                    }//lock (connModel.CanOpenLockObject)
                }//if (connModel.ConnectedOrWarning)
            }//if ((connModel.Connection == Connection.Primary) || ...
        }

        //*****************************************************************************************
        public void ReceivePing(CanPacket canPacket, ConnectionModel connModel)
        {
            if ((connModel.Connection == Connection.Primary) ||
                (connModel.Connection == Connection.Secondary))
            {
                int connIndex = getConnectionIndex(connModel);
                // The low seven bits of a CANopen COB-ID hold the node ID, so replies from any
                // node other than the gateway are dropped.
                if ((canPacket.CobId & 0x7F) != connModel.GatewayNodeId)
                    return;

                if (_pingModel[connIndex].IsPingObject(canPacket))
                {
                    // Only the ping reply itself stops the stopwatch; other packets leave it running.
                    _pingModel[connIndex].Stopwatch.Stop();
                    // Timing is processed first. The payload is decoded afterwards, and that step
                    // can change the connection status.
                    ProcessPingObject(connModel);
                    ProcessPingData(connModel, canPacket);
                }
            }//if ((connModel.Connection == Connection.Primary) || ...
        }

        //*****************************************************************************************
        private void ProcessPingObject(ConnectionModel connModel)
        {
            int connIndex = getConnectionIndex(connModel);
            // If no reply arrives before the next send, the restart discards the earlier timing.
            long pingTime = _pingModel[connIndex].Stopwatch.ElapsedMilliseconds;
            // A reply under one millisecond reads as 0, so it is counted as 1.
            if (pingTime == 0)
                pingTime = 1;

            // Measure the ping time
            if (connModel.InitialPing)
            {
                // The first reply after ResetPing sets both min and max, so they do not start from
                // 0.
                connModel.PingMax = pingTime;
                connModel.PingMin = pingTime;
                connModel.InitialPing = false;
            }

            if (pingTime < connModel.PingMin)
                connModel.PingMin = pingTime;

            if (pingTime > connModel.PingMax)
                connModel.PingMax = pingTime;

            // Store current pingTime
            connModel.PingTimes.Add(pingTime);

            // Calculate average ping time over the last 10 pings
            if (connModel.PingTimes.Count >= 10)
            {
                long pingAvg;

                decimal sum = new decimal(0);
                foreach (long var in connModel.PingTimes)
                {
                    int intValue = (int)var;
                    sum += intValue;
                }
                pingAvg = (long)Math.Round(sum / connModel.PingTimes.Count, 0, MidpointRounding.AwayFromZero);

                connModel.PingAvg = pingAvg;

                // Avg critical coundters are reset here
                if (true != isPingTimeCritical(connModel.PingAvg))
                {
                    connModel.CriticalPingCounter = 0;
                    connModel.CriticalAvgPingCounter = 0;
                }
                connModel.PingTimes.Clear();
            }

            // A reply counts as critical if its own time or the stored block average is critical.
            // A bad average therefore raises the counters on every reply until the next block
            // replaces it.
            if (isPingTimeCritical(pingTime) || isPingTimeCritical(connModel.PingAvg))
            {
                connModel.CriticalPingCounter++;
                Log.Warning(LogManager.BuildLogMessage("PingController.EvaluatePing", connModel.Connection, "CriticalPingCounter=" + connModel.CriticalPingCounter + ", PingTime=" + pingTime + ", AvgPingTime=" + connModel.PingAvg));

                if (isPingTimeCritical(connModel.PingAvg))
                {
                    connModel.CriticalAvgPingCounter++;
                    Log.Warning(LogManager.BuildLogMessage("PingController.EvaluatePing", connModel.Connection, "CriticalAvgPingCounter=" + connModel.CriticalAvgPingCounter + ", PingTime=" + pingTime + ", AvgPingTime=" + connModel.PingAvg));
                }
                logBusLoad("PingController.EvaluatePing", connModel);

                // Both comparisons are strict, so a counter must go past its threshold, not just
                // reach it.
                if (connModel.CriticalPingCounter > ConnectionModel.CriticalPingCounterErrorThreshold ||
                    connModel.CriticalAvgPingCounter > ConnectionModel.CriticalAvgPingCounterErrorThreshold)
                {
                    bool pingError = false;
                    try
                    {
                        // No event is raised once the connection is already Disconnected or Error.
                        if (ConnectionStatus.Disconnected != connModel.ConnectionStatus && ConnectionStatus.Error != connModel.ConnectionStatus)
                        {
                            // Wait for log to be written
                            System.Threading.Thread.Sleep(10);

                            Log.Error(LogManager.BuildLogMessage("PingController.EvaluatePing", connModel.Connection, "Critical Ping"));
                            // The handlers run on a pool thread, so they do not run on the thread
                            // that holds the receive path.
                            ThreadPool.QueueUserWorkItem(state =>
                            {
                                // Run concurrent while we block the PingThread with a lock!"
                                System.Threading.Thread.Sleep(10);
                                OnCriticalCondition(new CriticalConditionEventArgs("Critical Ping", connModel));

                                // Go on in your PingController thread
                            }, null);

                            // Sets CriticalPingError in the finally block only if the Error log
                            // was written and the event was queued without an exception.
                            pingError = true;   // Do not switch 10x
                        }
                    }
                    catch (System.Exception e)
                    {
                        Log.Error(LogManager.BuildLogMessage("PingController.EvaluatePing", connModel.Connection, e));
                    }
                    finally
                    {
                        if (pingError)
                            connModel.CriticalPingError = true;
                    }
                }
            }//if (isPingTimeCritical(pingTime) || isPingTimeCritical(connModel.PingAvg))
        }

        //*****************************************************************************************
        private bool isPingTimeCritical(long pingTime)
        {
            // Strictly greater than the poor threshold. An equal value is not critical.
            return (ConnectionModel.PingTime_PoorThreshold < pingTime);
        }

        //*****************************************************************************************
        private int getBusOverloadIndicatorPenalty(ushort busLoad)
        {
            // The limits are checked in rising order and the first match wins. The indicator is
            // clamped at zero after each penalty is added, so a penalty can lower the running
            // value as well as raise it.
            if (busLoad <= ConnectionModel.ExcellentBusLoadLimit)
                return ConnectionModel.ExcellentBusOverloadIndicatorPenalty;
            if (busLoad <= ConnectionModel.GoodBusLoadLimit)
                return ConnectionModel.GoodBusOverloadIndicatorPenalty;
            if (busLoad <= ConnectionModel.AcceptableBusLoadLimit)
                return ConnectionModel.AcceptableBusOverloadIndicatorPenalty;
            if (busLoad <= ConnectionModel.PoorBusLoadLimit)
                return ConnectionModel.PoorBusOverloadIndicatorPenalty;

            return ConnectionModel.VeryPoorBusOverloadIndicatorPenalty;
        }

        //*****************************************************************************************
        void ProcessPingData(ConnectionModel connModel, CanPacket sdoPacket)
        {
            // Replies that arrive after a disconnect are not allowed to overwrite the status or
            // the bus load.
            if (connModel.ConnectionStatus == ConnectionStatus.Disconnected)
                return;

            // Reads the reply payload as an unsigned 16-bit value. If that fails, only a log entry
            // is written, and the ping time has already been recorded.
            var readResult = CanPacketReader<ushort>.ReadData(sdoPacket.Data);
            if (!readResult.Success)
            {
                Log.Error(LogManager.BuildLogMessage("PingController.EvaluatePingData", connModel.Connection, "Error: " + readResult.Message));
                return;
            }

            int connIndex = getConnectionIndex(connModel);

            // Ping objects of any type other than CanStatus or BusLoad still count toward timing,
            // but their payload is ignored.
            PingObject.PingObjectType pingObjectType = _pingModel[connIndex].GetPingObjectType(sdoPacket);
            if (pingObjectType == PingObject.PingObjectType.CanStatus)
            {
                EvaluateCanStatus(connModel, readResult.Value);
            }
            else if (pingObjectType == PingObject.PingObjectType.BusLoad)
            {
                EvaluateBusLoad(connModel, readResult.Value);
            }
        }

        //*****************************************************************************************
        void EvaluateCanStatus(ConnectionModel connModel, ushort canStatus)
        {
            bool critical;
            string txt;
            // The bits are tested in priority order: 0x80, then 0x20, then 0x40. For example, 0x60
            // reports Error Passive, because 0x20 is tested before 0x40. 0xE0 reports Bus OFF.
            if ((canStatus & 0x80) != 0)
            {
                critical = true;
                txt = "Bus OFF";
            }
            else if ((canStatus & 0x20) != 0)
            {
                critical = true;
                txt = "Error Passive";
            }
            else if ((canStatus & 0x40) != 0)
            {
                critical = false;
                txt = "Warning";
            }
            else
            {
                critical = false;
                txt = "OK";
            }

            Log.Debug(connModel.Connection.GetDescription() + "  CAN Status Register: 0x" + canStatus.ToString("X02") + " (" + txt + ")");
            connModel.CanStatusMsg = txt;
            // Bus OFF and Error Passive set Warning, and every other value sets Connected. This
            // replaces any status other than Disconnected, which ProcessPingData has already
            // filtered out.
            if (critical)
                connModel.ConnectionStatus = ConnectionStatus.Warning;
            else
                connModel.ConnectionStatus = ConnectionStatus.Connected;
        }

        //*****************************************************************************************
        void EvaluateBusLoad(ConnectionModel connModel, ushort busLoad)
        {
            connModel.BusLoad = busLoad;
            // The offset is added to the stored value only. The debug log below still prints the
            // raw reading.
            if (_busLoadOffset > 0)
            {
                connModel.BusLoad += _busLoadOffset;
                if (connModel.BusLoad > 100)
                    connModel.BusLoad = 100;
            }

            // Peaks are logged only when they rise. StatisticsController resets MaxBusLoad to zero
            // so a new peak can build.
            if (connModel.MaxBusLoad < connModel.BusLoad)
            {
                connModel.MaxBusLoad = connModel.BusLoad;
                Log.Information(LogManager.BuildLogMessage("PingController.EvaluateBusLoad", connModel.Connection, "MaxBusLoad=" + connModel.MaxBusLoad));
            }
            Log.Debug(LogManager.BuildLogMessage("PingController.EvaluateBusLoad", connModel.Connection, "BusLoad=" + busLoad));

            bool prevPdoTrottleActiveState = connModel.PdoThrottleActive;
            // Throttling switches with each reading and has no hysteresis. A load at or above the
            // threshold turns it on, and the next reading below the threshold turns it off.
            if (connModel.BusLoad >= ConnectionModel.PdoThrottleCanBusLoadTheshold)
                connModel.PdoThrottleActive = true;
            else
                connModel.PdoThrottleActive = false;

            if (prevPdoTrottleActiveState != connModel.PdoThrottleActive)
                Log.Information(LogManager.BuildLogMessage("PingController.EvaluateBusLoad", connModel.Connection, "PdoThrottleEnabled=" + connModel.PdoThrottleActive));

            // The indicator accumulates across readings. Sustained load pushes it up, and low load
            // brings it back down, but never below zero.
            connModel.BusOverloadIndicator += getBusOverloadIndicatorPenalty(connModel.BusLoad);
            if (connModel.BusOverloadIndicator < 0)
                connModel.BusOverloadIndicator = 0;
            // The indicator saturates at the critical value. Every reading that leaves it at this
            // cap raises the overload event again.
            if (connModel.BusOverloadIndicator >= ConnectionModel.CriticalBusOverloadIndicator)
                connModel.BusOverloadIndicator = ConnectionModel.CriticalBusOverloadIndicator;
            if (connModel.BusOverloadIndicator >= ConnectionModel.CriticalBusOverloadIndicator)
            {
                // This flag is set here but never cleared here. Only SetupPing, DisposePing and
                // ResetPing clear it.
                connModel.CriticalBusOverload = true;

                try
                {
                    // Wait for log to be written
                    System.Threading.Thread.Sleep(10);

                    Log.Error(LogManager.BuildLogMessage("PingController.EvaluateBusLoad", connModel.Connection, "Critical Bus Overload"));
                    // The handlers run on a pool thread after a short delay, so they do not run on
                    // the thread that called EvaluateBusLoad.
                    ThreadPool.QueueUserWorkItem(state =>
                    {
                        // Run concurrent while we block the PingThread with a lock!"
                        System.Threading.Thread.Sleep(10);
                        OnCriticalCondition(new CriticalConditionEventArgs("CAN Bus Overload", connModel));

                        // Go on in your PingController thread
                    }, null);
                }
                catch (System.Exception e)
                {
                    Log.Error(LogManager.BuildLogMessage("PingController.EvaluateBusLoad", connModel.Connection, e));
                }
            }
        }

        //*****************************************************************************************
        private void logBusLoad(string context, ConnectionModel connModel)
        {
            Log.Information(LogManager.BuildLogMessage(context, connModel.Connection, "BusLoad=" + connModel.BusLoad + ", BusOverloadIndicator=" + connModel.BusOverloadIndicator + ", CriticalBusOverload=" + connModel.CriticalBusOverload));
        }

        //*****************************************************************************************
        public void ResetPing(ConnectionModel connModel)
        {
            // Resets one connection's ping statistics and critical flags. InitialPing makes the
            // next reply seed min and max. MaxBusLoad and PdoThrottleActive are left as they are.
            connModel.CanStatusMsg = "N/A";
            connModel.PingAvg = 0;
            connModel.PingMax = 0;
            connModel.PingMin = 0;
            connModel.InitialPing = true;
            connModel.CriticalPingCounter = 0;
            connModel.CriticalAvgPingCounter = 0;
            connModel.CriticalPingError = false;
            connModel.PingTimes.Clear();
            connModel.BusLoad = 0;
            connModel.BusOverloadIndicator = 0;
            connModel.CriticalBusOverload = false;
        }

        #region Events and Handlers ...
        public delegate void CriticalConditionHandler(object sender, CriticalConditionEventArgs e);
        public event CriticalConditionHandler CriticalConditionOccurred;
        protected virtual void OnCriticalCondition(CriticalConditionEventArgs e)
        {
            // If there are no subscribers, the condition is dropped. Subscribers are called from a
            // thread-pool thread.
            CriticalConditionOccurred?.Invoke(this, e);
        }
        #endregion

        //*****************************************************************************************
        public bool IsAnyPingObject(CanPacket sdoPacket, ConnectionModel connModel)
        {
            // There is no Primary/Secondary guard here, so any other connection throws from
            // getConnectionIndex. The call also needs SetupPing to have filled _pingModel first.
            int connIndex = getConnectionIndex(connModel);
            return _pingModel[connIndex].IsAnyPingObject(sdoPacket);
        }
    }
}
