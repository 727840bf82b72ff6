// Stands in for the invoice sync service: extracts the invoices the simulated disk holds and
// uploads them one by one in the background, reporting how far it has got.
using System;
using System.Threading;
using System.Threading.Tasks;
using GALDALIA.Plugin.Core;
using GALDALIA.Plugin.Core.Utils.Net;

namespace GALDALIA.Stubs
{
    public class InvoiceSync : ISyncDataPlugin
    {
        int total = -1, done;
        Action finished;

        public void ImmSyncData()
        {
            lock (this)
            {
                if (done < total)
                    return;
                total = DefaultDiskChannelPlugin.Disk.InvoiceCount;
                done = 0;
            }
            Task.Run(() =>
            {
                while (done < total)
                {
                    Thread.Sleep(5);
                    Interlocked.Increment(ref done);
                }
                finished?.Invoke();
            });
        }

        /// <summary>
        /// False until a sync has started.
        /// </summary>
        public bool GetProcess(ref int invoiceAmount, ref int extractCount, Action onFinished)
        {
            if (total < 0)
                return false;
            invoiceAmount = total;
            extractCount = done;
            finished = onFinished;
            return true;
        }
    }
}
