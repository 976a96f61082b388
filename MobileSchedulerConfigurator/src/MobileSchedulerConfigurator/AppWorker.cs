/*
 * Wraps BackgroundWorker so that callers pass the work, progress and completion handlers once, at
 * construction, and then start, cancel and compute percentages through small helpers. Progress
 * reporting is switched on here; cancellation is not.
 */
using System.ComponentModel;

namespace MobileSchedulerConfigurator
{

    public class AppWorker : BackgroundWorker
    {
        public object Owner { get; set; }

        public AppWorker(DoWorkEventHandler doWork
            , ProgressChangedEventHandler progressChanged
            , RunWorkerCompletedEventHandler workerCompleted)
        {
            WorkerReportsProgress = true;
            DoWork += doWork;
            ProgressChanged += progressChanged;
            RunWorkerCompleted += workerCompleted;
        }

        public void runWorker(object argument = null)
        {
            // RunWorkerAsync throws while the worker is running, so a second start during a run is
            // silently ignored.
            if (!IsBusy)
            {
                if (argument != null)
                {
                    RunWorkerAsync(argument);
                }
                else
                {
                    RunWorkerAsync();
                }
            }
        }

        public void cancelWorker()
        {
            // CancelAsync only runs when the caller has set WorkerSupportsCancellation; otherwise
            // this call does nothing.
            if (WorkerSupportsCancellation)
            {
                this.CancelAsync();
            }
        }

        public static int getPercentage(int counter, int itemsCount)
        {
            // Integer division truncates, so counter 3 of itemsCount 8 gives 300 / 8 = 37;
            // itemsCount must be nonzero.
            return (counter * 100) / itemsCount;
        }
    }
}
