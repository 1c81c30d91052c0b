/*
 * Stand-in for the LLRP toolkit (not the real library): the client that talks to a reader over
 * TCP. Open connects (an address may end in :port; the default port is 5084) and waits for the
 * reader's connection-attempt event. Each request waits for the reply with the same message ID up
 * to the timeout given; RO_ACCESS_REPORT and READER_EVENT_NOTIFICATION raise the events.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;
using Org.LLRP.LTK.LLRPV1.DataType;

namespace Org.LLRP.LTK.LLRPV1
{
    public class LLRPClient
    {
        private TcpClient _tcp;
        private NetworkStream _stream;
        private readonly ConcurrentDictionary<uint, Reply> _pending = new ConcurrentDictionary<uint, Reply>();
        private Reply _connectionAttempt;

        private class Reply
        {
            public readonly ManualResetEventSlim Arrived = new ManualResetEventSlim(false);
            public Message Message;
        }

        public event delegateReaderEventNotification OnReaderEventNotification;
        public event delegateRoAccessReport OnRoAccessReportReceived;

        public bool IsConnected
        {
            get { return _tcp != null && _tcp.Connected; }
        }

        public bool Open(string llrp_reader_name, int timeout, out ENUM_ConnectionAttemptStatusType status)
        {
            status = ENUM_ConnectionAttemptStatusType.Failed_Reason_Other_Than_A_Connection_Already_Exists;
            if (IsConnected)
            {
                status = ENUM_ConnectionAttemptStatusType.Failed_A_Client_Initiated_Connection_Already_Exists;
                return false;
            }
            string host = llrp_reader_name;
            int port = 5084;
            int colon = host.LastIndexOf(':');
            if (colon > 0)
            {
                port = int.Parse(host.Substring(colon + 1));
                host = host.Substring(0, colon);
            }

            var tcp = new TcpClient();
            try
            {
                if (!tcp.ConnectAsync(host, port).Wait(timeout))
                {
                    tcp.Close();
                    return false;
                }
            }
            catch (Exception)
            {
                tcp.Close();
                return false;
            }

            _tcp = tcp;
            _stream = tcp.GetStream();
            _connectionAttempt = new Reply();
            new Thread(ReceiveLoop) { IsBackground = true, Name = "LLRPClient receive" }.Start(_stream);

            if (!_connectionAttempt.Arrived.Wait(timeout))
            {
                Close();
                return false;
            }
            status = ((MSG_READER_EVENT_NOTIFICATION)_connectionAttempt.Message).ReaderEventNotificationData.ConnectionAttemptEvent.Status;
            if (status != ENUM_ConnectionAttemptStatusType.Success)
            {
                Close();
                return false;
            }
            return true;
        }

        public bool Close()
        {
            if (_tcp == null)
                return false;
            MSG_ERROR_MESSAGE error;
            Transact<MSG_CLOSE_CONNECTION_RESPONSE>(new MSG_CLOSE_CONNECTION(), out error, 2000);
            _tcp.Close();
            _tcp = null;
            return true;
        }

        private void ReceiveLoop(object state)
        {
            var stream = (NetworkStream)state;
            try
            {
                while (true)
                    Dispatch(LLRPFrame.Read(stream));
            }
            catch (Exception)
            {
                // The connection closed; pending requests time out.
            }
        }

        private void Dispatch(Message msg)
        {
            if (msg is MSG_RO_ACCESS_REPORT report)
            {
                OnRoAccessReportReceived?.Invoke(report);
            }
            else if (msg is MSG_READER_EVENT_NOTIFICATION notification)
            {
                Reply attempt = _connectionAttempt;
                if (notification.ReaderEventNotificationData?.ConnectionAttemptEvent != null && attempt != null)
                {
                    attempt.Message = msg;
                    attempt.Arrived.Set();
                }
                OnReaderEventNotification?.Invoke(notification);
            }
            else if (_pending.TryRemove(msg.MSG_ID, out Reply reply))
            {
                reply.Message = msg;
                reply.Arrived.Set();
            }
        }

        /// <summary>
        /// Sends the request and waits for its reply: the response, or null with msg_err set when
        /// the reader answered with ERROR_MESSAGE, or null with msg_err null on a timeout.
        /// </summary>
        private T Transact<T>(Message msg, out MSG_ERROR_MESSAGE msg_err, int time_out) where T : Message
        {
            msg_err = null;
            var reply = new Reply();
            _pending[msg.MSG_ID] = reply;
            try
            {
                LLRPFrame.Write(_stream, msg);
            }
            catch (Exception)
            {
                _pending.TryRemove(msg.MSG_ID, out reply);
                return null;
            }
            if (!reply.Arrived.Wait(time_out))
            {
                _pending.TryRemove(msg.MSG_ID, out reply);
                return null;
            }
            msg_err = reply.Message as MSG_ERROR_MESSAGE;
            return reply.Message as T;
        }

        public MSG_GET_READER_CAPABILITIES_RESPONSE GET_READER_CAPABILITIES(MSG_GET_READER_CAPABILITIES msg, out MSG_ERROR_MESSAGE msg_err, int time_out)
        {
            return Transact<MSG_GET_READER_CAPABILITIES_RESPONSE>(msg, out msg_err, time_out);
        }

        public MSG_GET_READER_CONFIG_RESPONSE GET_READER_CONFIG(MSG_GET_READER_CONFIG msg, out MSG_ERROR_MESSAGE msg_err, int time_out)
        {
            return Transact<MSG_GET_READER_CONFIG_RESPONSE>(msg, out msg_err, time_out);
        }

        public MSG_SET_READER_CONFIG_RESPONSE SET_READER_CONFIG(MSG_SET_READER_CONFIG msg, out MSG_ERROR_MESSAGE msg_err, int time_out)
        {
            return Transact<MSG_SET_READER_CONFIG_RESPONSE>(msg, out msg_err, time_out);
        }

        public MSG_ADD_ROSPEC_RESPONSE ADD_ROSPEC(MSG_ADD_ROSPEC msg, out MSG_ERROR_MESSAGE msg_err, int time_out)
        {
            return Transact<MSG_ADD_ROSPEC_RESPONSE>(msg, out msg_err, time_out);
        }

        public MSG_DELETE_ROSPEC_RESPONSE DELETE_ROSPEC(MSG_DELETE_ROSPEC msg, out MSG_ERROR_MESSAGE msg_err, int time_out)
        {
            return Transact<MSG_DELETE_ROSPEC_RESPONSE>(msg, out msg_err, time_out);
        }

        public MSG_START_ROSPEC_RESPONSE START_ROSPEC(MSG_START_ROSPEC msg, out MSG_ERROR_MESSAGE msg_err, int time_out)
        {
            return Transact<MSG_START_ROSPEC_RESPONSE>(msg, out msg_err, time_out);
        }

        public MSG_STOP_ROSPEC_RESPONSE STOP_ROSPEC(MSG_STOP_ROSPEC msg, out MSG_ERROR_MESSAGE msg_err, int time_out)
        {
            return Transact<MSG_STOP_ROSPEC_RESPONSE>(msg, out msg_err, time_out);
        }

        public MSG_ENABLE_ROSPEC_RESPONSE ENABLE_ROSPEC(MSG_ENABLE_ROSPEC msg, out MSG_ERROR_MESSAGE msg_err, int time_out)
        {
            return Transact<MSG_ENABLE_ROSPEC_RESPONSE>(msg, out msg_err, time_out);
        }

        public MSG_GET_ROSPECS_RESPONSE GET_ROSPECS(MSG_GET_ROSPECS msg, out MSG_ERROR_MESSAGE msg_err, int time_out)
        {
            return Transact<MSG_GET_ROSPECS_RESPONSE>(msg, out msg_err, time_out);
        }

        public MSG_ADD_ACCESSSPEC_RESPONSE ADD_ACCESSSPEC(MSG_ADD_ACCESSSPEC msg, out MSG_ERROR_MESSAGE msg_err, int time_out)
        {
            return Transact<MSG_ADD_ACCESSSPEC_RESPONSE>(msg, out msg_err, time_out);
        }

        public MSG_DELETE_ACCESSSPEC_RESPONSE DELETE_ACCESSSPEC(MSG_DELETE_ACCESSSPEC msg, out MSG_ERROR_MESSAGE msg_err, int time_out)
        {
            return Transact<MSG_DELETE_ACCESSSPEC_RESPONSE>(msg, out msg_err, time_out);
        }

        public MSG_ENABLE_ACCESSSPEC_RESPONSE ENABLE_ACCESSSPEC(MSG_ENABLE_ACCESSSPEC msg, out MSG_ERROR_MESSAGE msg_err, int time_out)
        {
            return Transact<MSG_ENABLE_ACCESSSPEC_RESPONSE>(msg, out msg_err, time_out);
        }

        public MSG_DISABLE_ACCESSSPEC_RESPONSE DISABLE_ACCESSSPEC(MSG_DISABLE_ACCESSSPEC msg, out MSG_ERROR_MESSAGE msg_err, int time_out)
        {
            return Transact<MSG_DISABLE_ACCESSSPEC_RESPONSE>(msg, out msg_err, time_out);
        }

        public MSG_GET_ACCESSSPECS_RESPONSE GET_ACCESSSPECS(MSG_GET_ACCESSSPECS msg, out MSG_ERROR_MESSAGE msg_err, int time_out)
        {
            return Transact<MSG_GET_ACCESSSPECS_RESPONSE>(msg, out msg_err, time_out);
        }
    }
}
