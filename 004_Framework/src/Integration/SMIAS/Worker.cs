/*
 * Queues outgoing short messages and submits them from a background sender thread through a
 * Manager connection that the SMSClient getter re-creates and logs in again whenever it is missing
 * or disconnected. Each submitted message's sequence id waits in a window dictionary until the
 * matching submit response arrives or the entry times out, and the outcome is raised through
 * OnMessageReceived together with incoming deliveries. An optional receiver thread, started by
 * BeginReceiveMessage, polls for incoming messages and sends keep-alive tests. The IsSending and
 * IsReceiving flags steer the two threads, and each one logs out on finishing only when the other
 * is not running; syncObj serializes reconnection and sender start-up.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Common.Logging;
using Framework.Integration.SMIAS.Protocol;

namespace Framework.Integration.SMIAS
{
    public class Worker: IWorker,IDisposable 
	{
        private static readonly ILog logger = LogManager.GetLogger(typeof(Worker));

		/// <summary>
		/// The live connection. IsLogon and Logout read this field directly, so checking or closing
		/// the connection does not trigger the reconnect done by the SMSClient getter.
		/// </summary>
		private Manager m_SMSClient = null;

		/// <summary>
		/// Checks the connection once without the lock and again under syncObj, so threads that
		/// find it down at the same time create and log in only one new Manager. Login takes the
		/// connection properties as they are at that moment, so they must be set before the first
		/// send or receive. An exception from Login reaches the caller after the lock is released,
		/// and the unconnected Manager stays in place to be tested again on the next access.
		/// </summary>
		public Manager SMSClient
		{
			get
			{
				if (m_SMSClient == null || !m_SMSClient.IsConnected )
				{
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(syncObj, ref lockTaken);
                        if (m_SMSClient == null || !m_SMSClient.IsConnected)
                        {
                            if (m_SMSClient != null)
                            {
                                this.m_SMSClient.Close();
                            }
                            m_SMSClient = new Manager();
                            // A new Manager starts without the response handler, so one attached
                            // to the old Manager is attached again.
                            if (HookedOnResponse) m_SMSClient.OnResponse += new Manager.ResponseEventHandler(CMPPResponseEventHandler);
                            m_SMSClient.ServiceType = ServiceType;
                            m_SMSClient.MessageMode = MessageMode;
                            // Values of 100 or less keep the Manager's own buffer size.
                            if (PacketBufferSize > 100) m_SMSClient.PacketBufferSize = PacketBufferSize;

                            logger.Warn("Manager & TcpClient instance are disposed and re-created.");
                            m_SMSClient.Login(ISMG_IP, ISMG_Port, SP_Id, SP_Auth, SP_SourceAddress, BindType);
                        }
                    }
                    finally
                    {
                        if (lockTaken) Monitor.Exit(syncObj); 
                    }

					
				}

				return m_SMSClient;
			}
		}
       

		public string ISMG_IP { get; set; }
        public int ISMG_Port { get; set; }
        public string SP_Id { get; set; }
        public string SP_Auth { get; set; }
        public string SP_SourceAddress { get; set; }
        public int PacketBufferSize { get; set; }

        /// <summary>
        /// 消息等待回执超时时间
        /// </summary>
        public int GlideTimeout { get; set; }
        /// <summary>
        /// The window count above which the sender pauses longer. When more than three times this
        /// many unanswered entries remain, RemoveExpiredGlideItems empties the window.
        /// </summary>
        public int GlideSize { get; set; }
   
        /// <summary>
        /// 申明
        /// </summary>
        public Byte FeeType { get; set; }
        /// <summary>
        /// 申明
        /// </summary>
        public Byte MessageMode { get; set; }
        /// <summary>
        /// 申明。
        /// </summary>
        public string ServiceType { get; set; }
        /// <summary>
        /// 鉴权连接类型。1 接收方 2 发送方 3 收发方
        /// </summary>
        public uint BindType { get; set; }

        /// <summary>
        /// seconds, Default=3sec. 连续检查新消息间隔，频率
        /// </summary>
        public double ReceiveInterval { get; set; }

        /// <summary>
        /// seconds, Default=3sec. 
        /// </summary>
        public double SendInterval { get; set; }

        /// <summary>
        ///  Default=30. 
        /// </summary>
        public double SendIdleCount { get; set; }


        /// <summary>
        /// The current receiver thread. BeginReceiveMessage aborts it before starting another, and
        /// Logout may abort it.
        /// </summary>
        private Thread ReceiverThread {get;set;}
        /// <summary>
        /// The current sender thread. BeginSendMessage starts it, and aborts it there when it looks
        /// stuck.
        /// </summary>
        private Thread SenderThread { get; set; }

		/// <summary>
		/// Takes the gateway address and login settings, and chains to the parameterless
		/// constructor for the defaults.
		/// </summary>
		public Worker(string ismg_IP ,  int ismg_Port , string sp_Id , string sp_Auth , string sp_SourceAddress , uint bindType ) : this()
		{
			this.ISMG_IP = ismg_IP;
			this.ISMG_Port = ismg_Port;
			this.SP_Id = sp_Id;
			this.SP_Auth = sp_Auth;
			this.SP_SourceAddress = sp_SourceAddress;
			this.BindType = bindType;
		}
        /// <summary>
        /// Whether CMPPResponseEventHandler is attached to the connection. The SMSClient getter
        /// reads it to attach the handler to a re-created Manager, while the sender, the receiver
        /// and the receiver's error path set or clear it.
        /// </summary>
        private bool HookedOnResponse=false;
        /// <summary>
        /// Guards re-creation of the connection and the start of a sender thread.
        /// </summary>
        private object syncObj = new object();
		/// <summary>
		/// Defaults are 3-second receive and send intervals, 30 idle rounds before the sender ends,
		/// fee type 3, a 1-minute response timeout and a window of 30. The Sleep blocks the
		/// constructing thread for 800 ms.
		/// </summary>
		public Worker()
		{
			this.ReceiveInterval = 3;
			this.SendInterval = 3;
            SendIdleCount = 30;
            FeeType = 3;
            GlideTimeout = 1;
            GlideSize = 30;
            ServiceType = "MFJ0110101";
			Thread.Sleep(800);
		}
        //Sending Queues
        private Queue m_sendQueue;
        /// <summary>
        /// Created on first use as a synchronized queue. Each item is a string array holding the
        /// retry count, message id, destination addresses, content and, when given, a fee type.
        /// </summary>
        private Queue SendQueue
        {
            get
            {
                if (m_sendQueue == null) m_sendQueue = Queue.Synchronized(new Queue());

                return m_sendQueue;
            }
        }
        
        //等待管理 
        private Dictionary<string, GlideItem> m_window = new Dictionary<string, GlideItem>();
        /// <summary>
        /// 已发送的消息。等待服务器回执的消息。键值是序列号码
        /// </summary>
        private Dictionary<string, GlideItem> GlideWindow
        {
            get
            {
                // Made with the Worker, so both the sender thread and the response handler on the
                // connection's thread lock this same dictionary around each use.
                return m_window;
            }
        }
        

		/// <summary>
		/// Validates the input, queues the message with retry count "0" and makes sure a sender
		/// thread is running. The returned id identifies later outcome events, not a delivery. A
		/// destination string of up to 15 characters passes without a comma, while a 16-character
		/// string throws unless it contains one.
		/// </summary>
		public string SendMessage(string destAddresses, string content)
		{
			if (String.IsNullOrEmpty(destAddresses) || (destAddresses.Length >15 && destAddresses.IndexOf(",")<0)) throw new ArgumentException("短信接收人不能为空，且应为'逗号'分隔.");

            string msID = NewMessageId();
            
            SendQueue.Enqueue(new string[]{"0", msID,destAddresses,content});

            if(logger.IsDebugEnabled)logger.Debug(String.Format("Message enqueued: DEST={1}  CONTENT={2} ID={0}",msID,destAddresses,content));
        
            BeginSendMessage();

			return msID;
		}

        /// <summary>
        /// Sending message with Fee Type: 
        /// </summary>
        /// <param name="destAddresses"></param>
        /// <param name="content"></param>
        /// <param name="feeType">短信类型是用于指定该条短消息的收费类型。0：对“计费用户号码”免费。1：对“计费用户号码”按条计信息费；2：对“计费用户号码”按包月收取信息费；3：对“计费用户号码”获取本SP服务关联业务收费；4：对“计费用户号码”获取产品收费。</param>
        /// <returns></returns>
        public string SendMessage(string destAddresses, string content,string feeType)
        {
            if (String.IsNullOrEmpty(destAddresses) || (destAddresses.Length > 15 && destAddresses.IndexOf(",") < 0)) throw new ArgumentException("短信接收人不能为空，且应为'逗号'分隔.");

            // An empty fee type falls back to the FeeType property as a decimal string, so 3
            // becomes "3". The sender later parses it with byte.Parse, so it must be a number from
            // 0 to 255.
            if (String.IsNullOrEmpty(feeType)) feeType = FeeType.ToString();

            string msID = NewMessageId();

            SendQueue.Enqueue(new string[] { "0", msID, destAddresses, content, feeType });

            if (logger.IsDebugEnabled) logger.Debug(String.Format("Message enqueued: DEST={1}  CONTENT={2} FeeType={3} ID={0}", msID, destAddresses, content,feeType));

            BeginSendMessage();

            return msID;
        }




        /// <summary>
        /// Static, so ids are unique across all Worker instances in the process; messageIdLock
        /// guards it.
        /// </summary>
        private static long lastMessageId;
        private static readonly object messageIdLock = new object();

        /// <summary>
        /// The local time to the millisecond, or one more than the last id when that is not
        /// later, so two messages queued in the same millisecond get different ids.
        /// </summary>
        private static string NewMessageId()
        {
            // The 17 year-to-millisecond digits fit easily in a long. Calls that read X, X and
            // then X again yield X, X + 1 and X + 2, so a burst of calls can run ahead of the
            // clock until real time catches up.
            long id = long.Parse(DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            lock (messageIdLock)
            {
                if (id <= lastMessageId) id = lastMessageId + 1;
                lastMessageId = id;
            }
            return id.ToString();
        }

		#region 发送
		/// <summary>
		/// True from the start of a sender until EndSendMessage. The sender's inner loop sends only
		/// while it is set.
		/// </summary>
		private bool IsSending { get; set; }

        /// <summary>
        /// Set when a sender starts and after each successful submit. BeginSendMessage uses it to
        /// judge whether the sender is stuck.
        /// </summary>
        private DateTime LastSenderActiveOn { get; set; }

		private void BeginSendMessage()
		{
            if (logger.IsDebugEnabled)
            {
                logger.Debug(String.Format("Queue Status: IsSending={0} Queue.Count={1} LastSenderActiveOn={2}", IsSending, SendQueue.Count,LastSenderActiveOn));
                if(SenderThread!=null)logger.Debug( String.Format("Thread IsAlive={0} State={1}",SenderThread.IsAlive,SenderThread.ThreadState));
            }

            // The sender counts as stuck only when all four conditions hold: the flag is set, a
            // thread exists, more than 10 messages wait and nothing was sent for over 2 minutes.
            // For example, 11 queued messages and a last send 3 minutes ago abort the thread,
            // clear the flag and let the block below start a new one; 10 queued messages never do.
            if (IsSending && SenderThread != null && SendQueue.Count>10 && (DateTime.Now - LastSenderActiveOn).TotalMinutes > 2)//thread dead
            {
                if (SenderThread != null)
                {
                    try
                    {
                        SenderThread.Abort();
                        SenderThread = null;
                    }
                    catch(Exception ex)
                    {
                        logger.Trace("SenderThread aborted.",ex);
                    }
                }

                IsSending = false;
                if (logger.IsWarnEnabled) logger.Warn(String.Format("SendingThread is Reseted to NULL due to Idle for {0} min.", (DateTime.Now - LastSenderActiveOn).TotalMinutes));
            }

			// The flag is tested again under syncObj, so concurrent SendMessage calls start only
			// one sender thread.
			if(!IsSending && SendQueue.Count>0) 
			{
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(syncObj, ref lockTaken);
                    if (!IsSending) //避免跨线程阻断
                    {
                        IsSending = true;
                        LastSenderActiveOn = DateTime.Now;
                        SenderThread = new Thread(SendQueuedMessage);
                        SenderThread.IsBackground = true;
                        SenderThread.Start();
                    }
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(syncObj);
                }
    			
			}
		}

        /// <summary>
        /// Only clears the flag. The sender stops dequeuing at its next check but keeps idling in
        /// its outer loop until the idle count runs out.
        /// </summary>
        private void EndSendMessage()
		{
            IsSending = false;
		}

		

        /// <summary>
        /// Runs on the sender thread. idleCount is reset to -1 after each message and grows by one
        /// per idle round, and each round sleeps two send intervals. With the defaults (3 s
        /// interval, SendIdleCount 30) the loop ends after 31 quiet rounds, about 186 seconds
        /// without traffic.
        /// </summary>
        private void SendQueuedMessage()
        {
            if(logger.IsInfoEnabled)logger.Info( String.Format("SendQueuedMessage, Queue Count:{0}, Idle Count:{1}",SendQueue.Count,SendIdleCount));
            Int32 siInMilliSecond = Convert.ToInt32(SendInterval * 1000);

            Int32 idleCount = -1;

            while (idleCount < SendIdleCount)
            {
                RemoveExpiredGlideItems();

                // A full window pauses the sender for three send intervals, 9 seconds by default,
                // before it sends more, so responses can come back.
                if (GlideWindow.Count > GlideSize) Thread.Sleep(siInMilliSecond * 3);

                while (IsSending && SendQueue.Count > 0)
                {
                    // SMSClient is read only when not logged in, and that read tries one
                    // reconnect. When the connection is still down, the failure is reported as
                    // "SUBMIT", "-1" with a text in place of a message id, and the connection is
                    // closed. The thread then waits seven intervals (21 seconds by default) and
                    // adds 3 to idleCount, so repeated failures end the thread sooner; the message
                    // stays queued.
                    if (!IsLogon && !SMSClient.IsConnected)
                    {
                        if(this.OnMessageReceived!=null)OnMessageReceived("SUBMIT","-1","无法连接到短信网关");
                        if (m_SMSClient != null) m_SMSClient.Close();
                  
                        Thread.Sleep(siInMilliSecond * 7);
                        idleCount = idleCount + 3;
                        break;
                    }

                    string[] msg = (string[])SendQueue.Dequeue();
                    
                    string msId = msg[1];

                    if (logger.IsDebugEnabled) logger.Debug(String.Format("Message Dequeued: DEST={1} CONTENT={2} ID={0}", msg[1], msg[2], msg[3]));
 
                    try
                    {
                        string sequeceId;
                        // 发送的时间 是用于 等待回执超时处理
                        if (msg.Length == 5)
                            sequeceId = SMSClient.SendMessage(msg[2], msg[3],byte.Parse(msg[4]) );
                        else
                            sequeceId = SMSClient.SendMessage(msg[2], msg[3], FeeType);
                        // A submit that returns no sequence id gets no window entry, so no success
                        // or timeout is reported for it.
                        if (!String.IsNullOrEmpty(sequeceId))
                            lock (GlideWindow) GlideWindow.Add(sequeceId, new GlideItem { SentOn = DateTime.Now, MessageId = msId, SequenceId = sequeceId });

                        LastSenderActiveOn = DateTime.Now;

                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format("Send Error: DEST={1} CONTENT={2} ID={0}. Message re-add to Sending Queue.", msId, msg[2], msg[3]), ex);
                        // msg[0] is the retry count; a message is queued again at most three times
                        // and then dropped, reported as "SUBMIT", "-1" with its id.
                        Int32 i = Int32.Parse(msg[0]);

                        // On three failures the count goes from "0" to "1", "2" and "3". A fourth
                        // failure finds 3 and reports the message, so a message is tried four
                        // times in all. Each requeued message goes to the back of the queue.
                        if (i < 3)
                        {
                            msg[0] = (i + 1).ToString();
                            SendQueue.Enqueue(msg);
                        }
                        else if (this.OnMessageReceived != null) OnMessageReceived("SUBMIT", "-1", msId);
                    }


                    // Waits 200 ms between submits normally, and one full send interval while the
                    // window is over GlideSize.
                    if (GlideWindow.Count > GlideSize)
                        Thread.Sleep(siInMilliSecond);
                    else
                        Thread.Sleep(200);

                    // Any dequeued message, sent or failed, resets the idle count.
                    idleCount = -1;

                    // Without a receiver thread, the sender attaches the response handler itself
                    // and calls ReceiveAllMessage(true) after each message, so submit responses
                    // can still reach CMPPResponseEventHandler. Failures here are only logged.
                    if (!IsReceiving)
                    {
                        try
                        {
                            if (!HookedOnResponse)
                            {
                                SMSClient.OnResponse += new Manager.ResponseEventHandler(CMPPResponseEventHandler);
                                HookedOnResponse = true;
                            }

                            SMSClient.ReceiveAllMessage(true);
                        }
                        catch (Exception ex)
                        {
                            logger.Error("SendQueuedMessage Error when HookedOnResponse ", ex);
                        }
                    }
                }



                //sending loop      
                try
                {
                    // Sends a keep-alive on every fifth idle round, and leaves it to the receiver
                    // when one runs. Right after sending idleCount is -1, so the first test comes
                    // on the second idle round, at 0, then at 5, 10 and so on.
                    if (idleCount % 5 == 0)
                    {
                        if (logger.IsDebugEnabled) logger.Debug(String.Format("SendQueuedMessage Idle: Queue Count:{0}, Idle Count:{1}", SendQueue.Count, SendIdleCount));

                        if (!IsReceiving)
                        {
                            ActiveTest();
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    logger.Error("ActiveTest Error when SendQueuedMessage, IsReceiving:False ", ex);
                }

                Thread.Sleep(siInMilliSecond * 2);
                idleCount++;
            }


            // The connection is shared, so logout waits for the receiver when it is still running.
            EndSendMessage();

            if (!IsReceiving) Logout("IdleCount exceeded.");

            if(logger.IsDebugEnabled) logger.Debug(String.Format("Queue SendThread finished: IsSending={0} IsReceiving={1}",IsSending , IsReceiving));
        }
		#endregion


		#region 等待
		/// <summary>
		/// Set by BeginReceiveMessage and cleared by EndReceiveMessage. The receiver loop, the
		/// sender's keep-alive and the sender's logout decision all read it.
		/// </summary>
		public bool IsReceiving { get; set; }

		/// <summary>
		/// Does nothing while IsReceiving is already set. Attaching the handler goes through
		/// SMSClient, which may connect and log in first.
		/// </summary>
		public void BeginReceiveMessage()
		{
			if (!this.IsReceiving)
			{				
				this.IsReceiving = true;

				if (!HookedOnResponse)
				{
                    SMSClient.OnResponse += new Manager.ResponseEventHandler(CMPPResponseEventHandler);
                    HookedOnResponse = true;
				}

				// A leftover receiver thread is aborted so only one receiver runs; a receiver
				// restarting itself from its own error handler is left to end by itself.
				if (ReceiverThread != null && ReceiverThread != Thread.CurrentThread)
				{
					try
					{
						ReceiverThread.Abort();
					}
					catch(Exception ex) 
					{
                        logger.Trace("ReceiverThread aborted.", ex);
					}

					ReceiverThread = null;
				}

				ReceiverThread = new Thread(ReceiveMessage);
				ReceiverThread.IsBackground = true;
				ReceiverThread.Start();
			}
		}

        public event MessageReceivedEventHandler OnMessageReceived;

        /// <summary>
        /// Does nothing without a subscriber. Deliveries with MessageMode 1 are not passed on;
        /// other deliveries are raised with source, destination and text. A submit response is
        /// matched to a window entry by its header sequence id, and a response with no entry,
        /// because it timed out or the window was cleared, is ignored.
        /// </summary>
        private void CMPPResponseEventHandler(CMPP_Response resp)
        {

            logger.Debug("OnMessageReceived hooked:" + (OnMessageReceived == null ? "False" : "True"));

            if (OnMessageReceived == null) return;

            if (resp is CMPP_DELIVER)
            {
                var d = (CMPP_DELIVER)resp;
                if(d.MessageMode != 1) OnMessageReceived(d.SourceAddress, d.DestinationAddress, d.ShortMessage);
            }
            else if (resp is CMPP_SUBMIT_RESP)
            {
                string msId = resp.Header.Sequence_Id.ToString();
                lock (GlideWindow)
                {
                    if (GlideWindow.ContainsKey(msId))
                    {
                        // Event arguments "SUBMIT", "1", message id report success; "0" reports a
                        // timeout and "-1" a connection failure or a message given up.
                        OnMessageReceived("SUBMIT", "1", GlideWindow[msId].MessageId);
                        GlideWindow.Remove(msId);
                    }
                }
            }
        }

        /// <summary>
        /// 删除过时的子窗口程序
        /// </summary>
        private void RemoveExpiredGlideItems()
        {
            // Uses one timestamp for all entries. Expired ids are gathered during the first locked
            // loop and removed in a second locked step, because the dictionary cannot change while
            // it is enumerated. With GlideTimeout 1, an entry sent 70 seconds ago is 1.17 minutes
            // old, so it is reported as "0" and removed; one sent 50 seconds ago stays.
            var now = DateTime.Now;
            List<string> removeList = new List<string>();
            lock (GlideWindow)
            foreach (var glide in GlideWindow.Values)
            {
                // An entry older than GlideTimeout minutes in total is reported as timed out.
                if (now.Subtract(glide.SentOn).TotalMinutes > GlideTimeout)
                {
                    if (this.OnMessageReceived != null) OnMessageReceived("SUBMIT", "0", glide.MessageId);
                    removeList.Add(glide.SequenceId);
                }
            }

            try
            {
                lock (GlideWindow)
                {
                    foreach (var key in removeList) GlideWindow.Remove(key);

                    // When more entries remain than three times GlideSize, 90 with the defaults,
                    // they are all dropped together without any report.
                    if (GlideWindow.Count > GlideSize * 3)
                    {
                        logger.Error("ReceiveMessage error: '" + GlideWindow.Count + "' messages have no status response.");
                        GlideWindow.Clear();
                    }
                }
            }
            catch
            {
                logger.Error("RemoveExpiredGlideItems error occured. ");
            }
            removeList = null;
        }
       
		/// <summary>
		/// Only clears the flag. The receiver leaves its loop after its current sleep and logs out
		/// if no sender is running.
		/// </summary>
		public void EndReceiveMessage()
		{
			IsReceiving = false;
		}
				
        /// <summary>
        /// 启动消息等待线程
        /// </summary>
        private void ReceiveMessage()
		{
			// i starts at 1, and every fifth pass adds a pause of five intervals and a keep-alive
			// before polling. With the 3-second default, the first cycle polls four times; after
			// that, each cycle waits 15 seconds, tests, and polls five times 3 seconds apart.
			Int32 siInMilliSecond = Convert.ToInt32(this.ReceiveInterval * 1000);
            Int32 i = 1;
			try
			{
                while (this.IsReceiving)
				{
                    if (i % 5 == 0)
                    {
                        Thread.Sleep(siInMilliSecond * 5);
                        ActiveTest();
                        i = 0;
                    }

                    // Polls only when already logged in. IsLogon does not reconnect, so the
                    // receiver leaves reconnection to code that reads SMSClient.
                    if (IsLogon) SMSClient.ReceiveMessage();
					Thread.Sleep( siInMilliSecond );
                    i++;
				}

                if (!IsSending)
                {
                    Logout("End Receiving");
                }
			}
			catch (Exception ex)
			{
                logger.Error("ReceiveMessage error:SMSClient will be reconnected to receive.",ex);
                // On any error the handler is detached, the thread waits five intervals, and the
                // receiver restarts through EndReceiveMessage and BeginReceiveMessage, which
                // attaches the handler again and may reconnect. The new receiver runs on a new
                // thread while this one ends.
                if (HookedOnResponse)
                {
                    SMSClient.OnResponse -= new Manager.ResponseEventHandler(CMPPResponseEventHandler);
                    HookedOnResponse = false;
                }

					Thread.Sleep( siInMilliSecond * 5);
					this.EndReceiveMessage();
					this.BeginReceiveMessage();
			}
		}
		#endregion

		/// <summary>
		/// Sends a keep-alive only when logged in.
		/// </summary>
		public void ActiveTest()
		{
			if(IsLogon) SMSClient.ActiveTest();
		}

		/// <summary>
		/// Reads the field rather than the SMSClient getter, so asking does not create or reconnect
		/// a connection.
		/// </summary>
		public bool IsLogon
		{
			get
			{
                return m_SMSClient != null && m_SMSClient.Logined;
			}
		}

		/// <summary>
		/// Stop Receiving, Stop Sending, Re-Login.
		/// </summary>
		/// <returns>Current SendQueue</returns>
		public Queue Reset()
        {
            // Stops both loops by clearing their flags, then logs out. The returned queue is the
            // live one, not a copy, and its messages go out when the next SendMessage starts a
            // sender.
            EndSendMessage();
            EndReceiveMessage();
			
			Logout("Reset");
            ActiveTest();
			return this.SendQueue;

		}

        #region IDisposable 成员

        /// <summary>
        /// worker is destroying.
        /// </summary>
        public event WorkerClosingEventHandler OnWorkerClosing;

        /// <summary>
        /// Clears both flags and logs out first. It then hands over the queue only when the queue
        /// still holds messages and someone subscribes.
        /// </summary>
        public void Dispose()
        {
            this.EndSendMessage();
            this.EndReceiveMessage();
            

            //IIS Recyling, SMSClient will be disposed. just logout.
            this.Logout("Dispose");

            if (OnWorkerClosing!=null && SendQueue.Count>0) OnWorkerClosing(this.SendQueue);
        }

        public void Logout(string when)
        {

            // The field stays null only until the first connection is made, so there is nothing to
            // log out then.
            if (m_SMSClient == null)
            {
                logger.Info("SMSClient has already been disposed.");
                return;
            }

            // A logout request is sent only while connected; the connection is closed either way.
            if (m_SMSClient.IsConnected)
            {
                logger.Info(String.Format("SMSClient Logout: {2}. IsReceiving:{0},IsSending:{1}", this.IsReceiving, this.IsSending,when));
                m_SMSClient.Logout();
            }
            
            m_SMSClient.Close();

            try
            {
                // Abort is requested only for threads whose state equals Running, and any
                // exception from it is ignored.
                if (ReceiverThread != null && ReceiverThread.ThreadState == ThreadState.Running) ReceiverThread.Abort();
                if (SenderThread != null && SenderThread.ThreadState == ThreadState.Running) SenderThread.Abort();
            }
            catch { }

        }
        #endregion
    }

}
