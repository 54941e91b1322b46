/*
 * Talks to a hardware-monitor server over TCP using short CRLF-terminated ASCII lines. The client
 * sends a pull command and expects the server to echo it. It then sends a start command and
 * collects text until an "[EOF]" line arrives. Finally it sends the length of the collected text
 * and takes the server's "OK" as confirmation. ReadData runs this exchange blocking on the
 * caller's thread. ReadDataAsync runs the same steps as a state machine in NetworkStreamCallBack,
 * where m_procedureStatus records which reply comes next and m_stringBuffer collects the text.
 * Connect must come first, and each Connect replaces the TcpClient.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace bralezo.Sensor
{
    class HwMonitorNetClient
    {
        //
        // const
        //
        const int MAX_BUFFER_SIZE = 1024;
        /// <summary>
        /// Port used by Connect(string) when the caller gives none.
        /// </summary>
        const int DEFAULT_SERVER_LISTEN_PORT = 31001;

        const string CMD_HW_MONITOR_ALL = "gethwmall" + "\r\n";
        const string CMD_HW_MONITOR_FAN = "gethwmfan" + "\r\n";
        const string CMD_HW_MONITOR_TEMPERATURE = "gethwmtemp" + "\r\n";
        const string CMD_HW_MONITOR_VOLTAGE = "gethwmvolt" + "\r\n";
        const string CMD_START_SENT = "startsend" + "\r\n";

        /// <summary>
        /// Ends a data transfer; its 7 characters are cut from the end of the gathered text before
        /// the length reply is sent.
        /// </summary>
        const string STR_EOF = "[EOF]" + "\r\n";
        const string STR_ACK_OK = "OK" + "\r\n";
        const string STR_ACK_ERROR = "ERROR" + "\r\n";

        /// <summary>
        /// NetClient
        /// </summary>
        private TcpClient m_tcpClient;
        private NetworkStream m_networkStream;
        /// <summary>
        /// Tells NetworkStreamCallBack how to read each reply, based on the step that came before
        /// it.
        /// </summary>
        private PROCEDURE_STATE m_procedureStatus;
        private string m_currentCmd = string.Empty;
        /// <summary>
        /// Allocated once by ReadDataAsync and reused by every chained BeginRead.
        /// </summary>
        private byte[] m_dataBuffer = null;
        /// <summary>
        /// Collects the async transfer across callbacks; once the marker is found it holds only the
        /// payload.
        /// </summary>
        private string m_stringBuffer = string.Empty;

        public HwMonitorNetClient()
        {
            try
            {
                m_tcpClient = new TcpClient();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void Connect(string server)
        {
            try
            {
                Connect(server, DEFAULT_SERVER_LISTEN_PORT);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void Connect(string server, int port)
        {
            try
            {
                if (m_tcpClient.Connected)
                {
                    m_procedureStatus = PROCEDURE_STATE.Disscount;
                }
                m_tcpClient.Close();
                m_tcpClient = new TcpClient();

                m_tcpClient.Connect(new IPEndPoint(IPAddress.Parse(server), port));
                m_procedureStatus = PROCEDURE_STATE.Connect;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void Disconnect()
        {
            try
            {
                CloseConnection();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Blocking form of the exchange. stringBuffer is assigned only when every step succeeds.
        /// If the echo differs, or the final reply is not exactly "OK\r\n", the method returns and
        /// the caller's string is unchanged. GetStream throws before the try block if the client is
        /// not connected.
        /// </summary>
        public void ReadData(ref string stringBuffer)
        {
            byte[] dataBuffer = new byte[MAX_BUFFER_SIZE];
            int bytesRead = 0;
            NetworkStream networkStream = m_tcpClient.GetStream();
            string tempStr = string.Empty;
            StringBuilder receivedData = new StringBuilder();
            string realData = string.Empty;

            try
            {       //
                //Send pull command
                //                
                SendCommand(CMD_HW_MONITOR_ALL);
                if (networkStream.CanRead)
                {
                    bytesRead = networkStream.Read(dataBuffer, 0, dataBuffer.Length);
                    tempStr = Encoding.ASCII.GetString(dataBuffer, 0, bytesRead);
                    // The whole first read is compared with the command, so an echo split across
                    // reads, or followed by more bytes, counts as a mismatch.
                    if (!tempStr.Equals(CMD_HW_MONITOR_ALL))
                    {
                        return;
                    }
                }

                //
                //Send start cmd 
                //                
                SendCommand(CMD_START_SENT);
                if (networkStream.CanRead)
                {
                    // Polls every 500 ms until the gathered text contains "[EOF]"; with no data
                    // and no marker from a live server this loop never ends.
                    do
                    {   
                        if (networkStream.DataAvailable)
                        {
                            bytesRead = networkStream.Read(dataBuffer, 0, dataBuffer.Length);
                            tempStr = Encoding.ASCII.GetString(dataBuffer, 0, bytesRead);
                            receivedData.Append(tempStr);
                        }
                        else
                        {
                            // Poll reporting readable while no data is available means the peer
                            // has closed the connection. This is raised as a connection reset so
                            // the loop ends.
                            if (m_tcpClient.Client.Poll(0, SelectMode.SelectRead) && !networkStream.DataAvailable)
                            {
                                throw new SocketException((int)SocketError.ConnectionReset);
                            }
                            Thread.Sleep(500);
                            tempStr = string.Empty;
                        }
                    }
                    while (receivedData.ToString().IndexOf(STR_EOF) == -1);
                }

                //
                //parse data
                //                
                realData = receivedData.ToString().Substring(0, receivedData.Length - STR_EOF.Length);
                                
                // The acknowledgement is the payload length in decimal. For example, if 1500
                // characters remain after the marker is cut, the client sends "1500\r\n" and the
                // server answers "OK\r\n" to accept it.
                string str = realData.Length.ToString() + "\r\n";
                SendCommand(str);
                if (networkStream.CanRead)
                {
                    bytesRead = networkStream.Read(dataBuffer, 0, dataBuffer.Length);
                    tempStr = Encoding.ASCII.GetString(dataBuffer, 0, bytesRead);
                    if (tempStr.Equals(STR_ACK_OK))
                    {
                        stringBuffer = realData;
                    }
                }

            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Starts the asynchronous exchange and returns at once. The read is posted before the pull
        /// command is sent, so the server's echo reaches NetworkStreamCallBack. The state is set to
        /// SendCommand so the callback treats that first reply as the echo.
        /// </summary>
        public void ReadDataAsync()
        {
            try
            {
                if (m_dataBuffer == null)
                {
                    //
                    //create data buffer for recever data
                    //
                    m_dataBuffer = new byte[MAX_BUFFER_SIZE];
                }

                //
                //start beginread
                //
                m_networkStream = m_tcpClient.GetStream();
                m_networkStream.BeginRead(m_dataBuffer, 0, MAX_BUFFER_SIZE, new AsyncCallback(NetworkStreamCallBack), null);

                //
                //Send cmd
                //
                SendCommand(CMD_HW_MONITOR_ALL);
                m_currentCmd = CMD_HW_MONITOR_ALL;
                m_procedureStatus = PROCEDURE_STATE.SendCommand;

            }
            catch (Exception)
            {

                throw;
            }

        }

        public void ReadDataAsync(SENSOR_TYPE sensorType)
        {

        }

        /// <summary>
        /// Returns false on every call.
        /// </summary>
        public bool IsDataReady()
        {
            bool result = false;
            return (result);
        }

        public PROCEDURE_STATE Status
        {
            get { return m_procedureStatus; }
        }

        /// <summary>
        /// Call back
        /// </summary>
        /// <param name="ar"></param>
        private void NetworkStreamCallBack(IAsyncResult ar)
        {
            // Runs each time a posted read completes. Every branch that expects more data posts
            // the next BeginRead itself. A mismatched echo, the final reply, or any exception ends
            // the chain by closing the connection, and exceptions are not passed on to any caller.
            int bytesRead = 0;
            try
            {
                bytesRead = m_tcpClient.GetStream().EndRead(ar);
                string recevDatas = Encoding.ASCII.GetString(m_dataBuffer, 0, bytesRead);

                switch (m_procedureStatus)
                {
                    case PROCEDURE_STATE.SendCommand:
                        // The echo must equal the current command exactly; otherwise the
                        // connection is closed and the state becomes Disscount.
                        if (recevDatas != m_currentCmd)
                        {
                            CloseConnection();
                            return;
                        }

                        SendCommand(CMD_START_SENT);
                        m_procedureStatus = PROCEDURE_STATE.DataReceived;
                        m_tcpClient.GetStream().BeginRead(m_dataBuffer, 0, m_dataBuffer.Length,
                          new AsyncCallback(NetworkStreamCallBack), null);
                        break;
                    case PROCEDURE_STATE.DataReceived:
                        m_stringBuffer += recevDatas;

                        // All text gathered so far is checked for the marker, so a marker
                        // split across two reads is still found.
                        if (m_stringBuffer.IndexOf(STR_EOF) != -1)
                        {
                            string realData = m_stringBuffer.Substring(0, m_stringBuffer.Length - STR_EOF.Length);
                            m_stringBuffer = realData;

                            // The length is taken after the marker is cut from m_stringBuffer, so
                            // it counts only payload characters.
                            string str = m_stringBuffer.Length.ToString() + "\r\n";
                            SendCommand(str);
                            m_procedureStatus = PROCEDURE_STATE.DataValidation;
                        }

                        // The read is posted again even after the marker is found, so the OK or
                        // ERROR reply arrives while the state is DataValidation.
                        m_tcpClient.GetStream().BeginRead(m_dataBuffer, 0, m_dataBuffer.Length,
                          new AsyncCallback(NetworkStreamCallBack), null);
                        break;
                    case PROCEDURE_STATE.DataValidation:
                        // Only "ERROR\r\n" discards the payload; any other reply, OK included,
                        // keeps m_stringBuffer and just closes the connection.
                        if (recevDatas.Equals(STR_ACK_ERROR))
                        {
                            m_stringBuffer = string.Empty;
                        }
                        CloseConnection();
                        break;
                    case PROCEDURE_STATE.Disscount:
                        break;
                    case PROCEDURE_STATE.Connect:
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {

                CloseConnection();
            }

        }

        /// <summary>
        /// After this a fresh Connect is needed, which builds a new TcpClient.
        /// </summary>
        private void CloseConnection()
        {
            m_tcpClient.Close();
            m_procedureStatus = PROCEDURE_STATE.Disscount;
        }

        /// <summary>
        /// Writes straight to the socket as ASCII, so any non-ASCII character would be sent as '?'.
        /// </summary>
        private void SendCommand(string commandName)
        {
            try
            {
                Byte[] buf = Encoding.ASCII.GetBytes(commandName);
                m_tcpClient.Client.Send(buf);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
