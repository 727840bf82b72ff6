/*
 * Sends the user heartbeat request at once and then every 60000 ms from a thread-pool timer; the
 * static field keeps the timer referenced and makes repeat calls do nothing.
 */
using BaseData;
using System.Threading;

namespace BaseUI
{
    /// <summary>
    /// 心跳：每分钟告诉服务器本用户在线
    /// </summary>
    public static class HeartBeatHandler
    {
        private static Timer timer;

        public static void StartHeartBeart()
        {
            if (timer == null)
            {
                timer = new Timer(s => WebAPI.sGet("http://api.cloudsvc.example/api/v1/User/HeartBeat", true), null, 0, 60000);
            }
        }
    }
}
