// Stands in for the click-tracking (buried point) service: keeps the posted clicks in memory.
using System;
using System.Collections.Generic;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Entity.BuriedPoint;

namespace GALDALIA.Stubs
{
    public class ClickTracking : IBuriedPoint
    {
        readonly List<string> clicks = new List<string>();

        public void PostBuriedPointInfo(ClickEventEnum clickEvent, object data, string remark)
        {
            lock (clicks)
                clicks.Add($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {clickEvent} {remark}");
        }
    }
}
