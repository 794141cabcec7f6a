/*
 * Runs a socket server window that broadcasts forward, reverse, stop and timer commands to every
 * connected device and shows their replies. Window_Loaded creates the socket, attaches the
 * connect, disconnect and receive handlers, then starts the server. The buttons send "$...#"
 * framed messages and log them to listData. Incoming text is assembled into packets in
 * Socket_OnSDataReceiveString, where a STOP reply clears the isRunning flag that the forward and
 * reverse buttons set. listInfo is rebuilt from the socket's one-based id list on each connect and
 * disconnect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.Xpf.Core;

namespace SeaEnv
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : DXWindow
    {
        private EasySocketX.EasySocketXX socket;
        /// <summary>
        /// Holds the characters received since the last '$' and keeps them between receive events,
        /// so a packet split over two chunks is still joined.
        /// </summary>
        private string _recvPacket;
        private bool isRunning = false;
        /// <summary>
        /// Distinct peer addresses seen so far, static and so shared by all windows; the shown code
        /// never removes an entry on disconnect.
        /// </summary>
        private static List<string> ipList = new List<string>();
        /// <summary>
        /// Raised once each time an address is appended to ipList, so it tracks that list's length.
        /// </summary>
        private static int ucCount = 0;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Socket_OnSDisconnect(string DataID, string LocalName, string PeerIP, string PeerPort, string IP, string Port, int UserDataSize, int UserDataPoint)
        {
            listInfo.Items.Clear();

            // Ids are read by one-based index from 1 to SConnectedCount, and the id of the leaving
            // peer is skipped by comparison.
            for (int i = 1; i < socket.SConnectedCount + 1; i++)
            {
                if (socket.SGetIDString(i) != DataID)
                    listInfo.Items.Add(socket.SGetIDString(i));
            }

        }

        private void Socket_OnSConnect(string LocalName, string PeerIP, string PeerPort, string IP, string Port, ref bool Connected, ref string SaveDataID, ref int UserDataSize)
        {
            SaveDataID = PeerIP + "(" +PeerPort + ")";
        }

        private void btFoward_Click(object sender, RoutedEventArgs e)
        {
            // isRunning is set when a direction is sent, so a second direction command is refused
            // while the mechanism is reported as running.
            if (isRunning == false)
            {
                if (socket.SConnectedCount > 0)
                {

                    // Framed as '$', the command, '#' and CRLF, the same framing the receive
                    // parser looks for.
                    socket.SBrodcastMsg("$FOWD#" + "\r\n");
                    isRunning = true;
                    listData.Items.Add("[" + DateTime.Now.ToString() + "] [Brodcasting] >> FOWD");
                    
                }
                else
                {
                    listData.Items.Add("접속된 단말기가 없습니다.");
                   
                }
                // Both branches above add an item, so Count - 1 is always a valid index here.
                listData.ScrollIntoView(listData.Items[listData.Items.Count - 1]);
            }
            else
            {
                MessageBox.Show("현재 동작중입니다.");
            }
        }

        private void btStop_Click(object sender, RoutedEventArgs e)
        {
            if (socket.SConnectedCount > 0)
            {


                // Stop is sent regardless of isRunning so the operator can always halt the devices.
                socket.SBrodcastMsg("$STOP#" + "\r\n");
                listData.Items.Add("[" + DateTime.Now.ToString() + "] [Brodcasting] >> STOP");
            }
            else
            {
                listData.Items.Add("접속된 단말기가 없습니다.");

            }
            listData.ScrollIntoView(listData.Items[listData.Items.Count - 1]);
        }

        private void btBack_Click(object sender, RoutedEventArgs e)
        {
            if (isRunning == false)
            {
                if (socket.SConnectedCount > 0)
                {

                    socket.SBrodcastMsg("$BACK#" + "\r\n");
                    isRunning = true;
                    listData.Items.Add("[" + DateTime.Now.ToString() + "] [Brodcasting] >> BACK");

                }
                else
                {
                    listData.Items.Add("접속된 단말기가 없습니다.");

                }
                listData.ScrollIntoView(listData.Items[listData.Items.Count - 1]);
            }
            else
            {
                MessageBox.Show("현재 동작중입니다.");
            }
        }

        void StartServer()
        {
            // Handlers are attached in Window_Loaded before this call turns the server on, so
            // events from the first connections reach them.
            socket.SOneBlockSize = 32;
            socket.ServerActive = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            socket = new EasySocketX.EasySocketXX();
            socket.OnSConnect += Socket_OnSConnect;
            socket.OnSConnected += Socket_OnSConnected;
            socket.OnSDisconnect += Socket_OnSDisconnect;
            socket.OnSDataReceiveString += Socket_OnSDataReceiveString;
            StartServer();
        }

        private void Socket_OnSConnected(string DataID, string LocalName, string PeerIP, string PeerPort, string IP, string Port, int UserDataSize, int UserDataPoint)
        {
            try
            {
                string ip = DataID.Split('(')[0];

                if (ip == "0.0.0.0" || IP == "0.0.0.0")
                    return;

                int cnt = 0;

                if(ipList.Count == 0)
                {
                    ucCount++;
                    ipList.Add(ip);
                }

                for (int i = 0; i < ipList.Count; i++)
                {
                    if(ip != ipList[i])
                    {
                        cnt++;
                    }

                    if(cnt == ipList.Count)
                    {
                        ucCount++;
                        ipList.Add(ip);
                    }
                }


                // Any exception in this handler is caught and dropped, so listInfo is only
                // refreshed when the steps above finish.
                listInfo.Items.Clear();

                for (int i = 1; i < socket.SConnectedCount + 1; i++)
                {

                    listInfo.Items.Add(socket.SGetIDString(i));
                }

            }
            catch
            { }
            
            

        }

        private void Socket_OnSDataReceiveString(string DataID, string DataString, int DataSize, int UserDataSize, int UserDataPoint, bool OnTimeOut)
        {
            try
            {
                // '$' empties the buffer, '#' closes a packet and acts on it, and other characters
                // are appended. For "$STOP#\r\n" the buffer becomes "STOP" at '#', then gains
                // "\r\n", which the next '$' clears.
                for (int i = 0; i < DataSize; i++)
                {
                    if (DataString[i] == '$')
                    {
                        _recvPacket = string.Empty;
                    }
                    else if (DataString[i] == '#')
                    {
                        if (_recvPacket == "FOWD")
                        {
                            lbStatus.Content = "정방향 회전...";

                        }
                        else if (_recvPacket == "BACK")
                        {
                            lbStatus.Content = "역방향 회전...";

                        }
                        else if (_recvPacket == "STOP")
                        {
                            lbStatus.Content = "정지상태...";
                            // Only a reported STOP clears isRunning, so forward and reverse stay
                            // locked until a device confirms it has stopped.
                            isRunning = false;

                        }
                        // The whole received chunk is logged, not only the packet, once for each
                        // '#' in it.
                        listData.Items.Add("[" + DateTime.Now.ToString() + "] [" + DataID + "] << " + DataString);
                        listData.ScrollIntoView(listData.Items[listData.Items.Count - 1]);
                        
                        
                    }
                    else
                    {
                        _recvPacket += DataString[i].ToString();
                    }
                }


            }
            catch(Exception)
            {

            }
            
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Connections are dropped before the server is switched off and the reference
            // released.
            socket.SDisconnectAll();
            socket.ServerActive = false;
            if (socket != null)
            {
                socket = null;
            }
        }

        private void btSetTime_Click(object sender, RoutedEventArgs e)
        {
            if(socket.SConnectedCount > 0)
            {
                // The combo box text is sent as is between "$TI" and '#', e.g. "30" gives
                // "$TI30#"; isRunning is not changed.
                socket.SBrodcastMsg("$TI" + cbTimer.Text + "#" + "\r\n");
                listData.Items.Add("[" + DateTime.Now.ToString() + "] [Brodcasting] >> SET TIMER :" + cbTimer.Text + " s");
            }
            else
            {
                listData.Items.Add("접속된 단말기가 없습니다.");

            }
            listData.ScrollIntoView(listData.Items[listData.Items.Count - 1]);
        }
    }
}
