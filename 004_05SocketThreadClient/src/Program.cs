/*
 * A console TCP client connects to localhost port 4554 and prints whatever the server sends, while
 * the main loop sends each typed line as UTF-16 text. Receiving runs as a callback chain in which
 * each callback posts the next receive.
 */
using System;
using System.Net.Sockets;

namespace _05SocketThreadClient
{
    class Program
    {
        /// <summary>
        /// Every receive reuses this buffer, and the next receive is posted only after the current
        /// data is decoded.
        /// </summary>
        static readonly byte[] Buffer = new byte[1024];

        static void Main(string[] args)
        {

            Socket cs = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            cs.Connect("localhost", 4554);

            // The socket is passed as state so the callback can end this receive and post the next
            // one.
            cs.BeginReceive(Buffer, 0, Buffer.Length, SocketFlags.None, new AsyncCallback(ReceiveCallBack), cs);

            while (true)
            {
                string msg = "Message form Client: "+ Console.ReadLine();
                byte[] fdata = System.Text.Encoding.Unicode.GetBytes(msg);
                cs.BeginSend(fdata, 0, fdata.Length, SocketFlags.None, null, null);
            }

        }

        private static void ReceiveCallBack(IAsyncResult result)
        {
            Socket clientSocket = (Socket)result.AsyncState;
            int receivedBytes = clientSocket.EndReceive(result);
            // Zero bytes means the server closed the connection; no further receive is posted.
            if (receivedBytes == 0)
            {
                return;
            }

            // Decodes only the bytes actually received, so 10 bytes yield 5 UTF-16 characters.
            string receivedMessage = System.Text.Encoding.Unicode.GetString(Buffer, 0, receivedBytes);

            Console.WriteLine(receivedMessage);

            clientSocket.BeginReceive(Buffer, 0, Buffer.Length, SocketFlags.None, new AsyncCallback(ReceiveCallBack), clientSocket);
        }
    }
}
