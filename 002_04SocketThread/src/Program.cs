/*
 * Runs a TCP server on port 4554 that accepts clients asynchronously, greets each one, sends it a
 * timestamped message every two seconds and prints the text it sends. Main starts the first
 * accept, and each accept callback serves one client and then starts the next accept. Each client
 * has its own timer and its own receive loop, which carries the socket and buffer through the
 * async state. Text in both directions is encoded with Encoding.Unicode.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;

namespace _04SocketThread
{
    class Program
    {
        static void Main(string[] args)
        {
            Socket myServer = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            myServer.Bind(new IPEndPoint(IPAddress.Any, 4554));
            // Up to 10 pending connections can wait in the backlog before they are accepted.
            myServer.Listen(10);
            myServer.BeginAccept(new AsyncCallback(ClientAcceptCallBack), myServer);
            Console.WriteLine("Server is Ready！");
            // The accept callbacks run on thread-pool threads, so this blocking read keeps the
            // process alive until a key is pressed.
            Console.ReadKey();
        }


        static void ClientAcceptCallBack(IAsyncResult result)
        {
            Socket myServer = (Socket)result.AsyncState;
            // The listening socket comes back through AsyncState, as it was passed to BeginAccept.
            Socket clientSocket = myServer.EndAccept(result);
            try
            {
                clientSocket.Send(Encoding.Unicode.GetBytes("Hi,I accept your request at " + DateTime.Now.ToString()));
            }
            catch (SocketException socketEx)
            {
                Console.WriteLine(socketEx.Message);
            }
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Interval = 2000;
            timer.Enabled = true;
            // The handler captures this client's socket and timer, so each client gets its own
            // messages every 2000 ms.
            timer.Elapsed += delegate(object o, ElapsedEventArgs a)
             {
                 if (clientSocket.Connected)
                 {
                     try
                     {
                         clientSocket.Send(Encoding.Unicode.GetBytes("I accept your orther request at " + DateTime.Now.ToString()));
                     }
                     catch (SocketException socketEx)
                     {
                         Console.WriteLine(socketEx.Message);
                     }
                 }
                 else
                 {
                     // Once Connected reports false, the timer stops itself and no more messages
                     // are sent to that client.
                     timer.Stop();
                     timer.Enabled = false;
                     Console.WriteLine("Client is not contect,timer is stop!");
                 }
             };
            timer.Start();
            // Receiving starts only after the greeting and timer are set up for this client. Each
            // client has its own buffer, handed to ReceiveCallBack together with its socket.
            byte[] buffer = new byte[1024];
            clientSocket.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(ReceiveCallBack), Tuple.Create(clientSocket, buffer));
            // Starting the next accept here lets the server take one client after another.
            myServer.BeginAccept(new AsyncCallback(ClientAcceptCallBack), myServer);
        }

        static void ReceiveCallBack(IAsyncResult result)
        {
            Tuple<Socket, byte[]> state = (Tuple<Socket, byte[]>)result.AsyncState;
            try
            {
                Socket clientSocket = state.Item1;
                byte[] buffer = state.Item2;

                int receiveNumber = clientSocket.EndReceive(result);
                // A zero-byte read means the peer has shut down its side, so the socket is closed
                // and no new read is started.
                if (receiveNumber == 0)
                {
                    clientSocket.Close();
                    return;
                }
                // Only the receiveNumber bytes just read are decoded, because the rest of the
                // buffer may still hold older data.
                string receiveStr = Encoding.Unicode.GetString(buffer, 0, receiveNumber);

                Console.WriteLine(receiveStr + " from " + clientSocket.RemoteEndPoint.ToString());

                // The same state tuple is passed on, so this client keeps reusing one buffer.
                clientSocket.BeginReceive(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(ReceiveCallBack), state);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Any failure closes the client and ends its receive loop, since no new read is
                // started.
                state.Item1.Close();
            }
        }
    }
}
