using System.ComponentModel;

namespace MobileSchedulerConfigurator
{

    public class AppWorker : BackgroundWorker
    {
        public object Owner { get; set; }

        public AppWorker(DoWorkEventHandler AppWorker_DoWork
            , ProgressChangedEventHandler AppWorker_Progress
            , RunWorkerCompletedEventHandler AppWorker_Completed)
        {
            WorkerReportsProgress = true;
            DoWork += AppWorker_DoWork;
            ProgressChanged += AppWorker_Progress;
            RunWorkerCompleted += AppWorker_Completed;
        }

        public void runWorker(object argument = null)
        {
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
            if (WorkerSupportsCancellation)
            {
                this.CancelAsync();
            }
        }

        public static int getPercentage(int counter, int itemsCount)
        {
            return (counter * 100) / itemsCount;
        }
    }
}
