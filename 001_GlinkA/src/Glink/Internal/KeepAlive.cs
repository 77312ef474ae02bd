/*
 * Sends a fixed three-byte packet on a ComGgate connection after each full interval without
 * activity. Start runs the loop on a new thread kept in the connection's commThread, and idle time
 * is measured from lastActivityTick, so anything that updates that tick postpones the packet.
 */
using System;
using System.Threading;
using no.gallavo.glink.com;

namespace Glink.Internal
{
    class KeepAlive
    {
        internal ComGgate Connection;
        internal int IntervalMs;
        internal KeepAlive(ComGgate connection, int intervalSeconds)
        {
            this.Connection = connection;
            this.IntervalMs = intervalSeconds * 1000;
        }
        internal void Start()
        {
            ThreadStart start = new ThreadStart(Run);
            Connection.commThread = new Thread(start);
            Connection.commThread.Start();
        }
        void Run()
        {
            int elapsed;
            byte[] packet = new byte[3];
            packet[0] = 0;
            packet[1] = 1;
            packet[2] = 205;
            for (; ; )
            {
                elapsed = Environment.TickCount - Connection.lastActivityTick;
                if (elapsed >= IntervalMs)
                {
                    Connection.SendPacket(packet, 3);
                    elapsed = 0;
                }
                try
                {
                    // Sleeps only for the rest of the interval, e.g. 20000 ms when the interval is
                    // 30 s and 10 s have passed idle; an interrupt just wakes it early to check
                    // again.
                    Thread.Sleep(IntervalMs - elapsed);
                }
                catch (ThreadInterruptedException)
                {
                }
            }
        }
    }
}
