/*
 * Runs a restore or destroy of the settings held by a DataBases object on an AppWorker, while a
 * ProgressForm stays over a disabled owner form. Owner must be set before execute, which
 * dereferences it; the before-run, status and after-complete callbacks are optional. The worker
 * method dispatches to DataBases, and progress reports carrying ProgressIntegrationData are
 * applied to the form. The completion handler closes the form, re-enables the owner, and then
 * shows an error, offers to deactivate an unreadable configuration file, or calls the completion
 * callback. DeactivateInvalidFileConfiguration carries the failure stage from the worker method to
 * the completion handler.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace MobileSchedulerConfigurator
{
    class IntegrationManager
    {
        public enum Operation
        {
            Destroy,
            Restore
        }
        public Form Owner { get; set; }
        public delegate void BeforeRun();
        private BeforeRun beforeRun;
        public delegate void AfterComplete(bool onlyRefresh);
        private AfterComplete afterComplete;
        public delegate void UpdateStatus(int value, string txt);
        private UpdateStatus updateStatus;       
        private ProgressForm progress;
        private DataBases _dataDB;
        private Operation _operation;
        /// <summary>
        /// Set by the worker method when a failure happens while DataBases.StageRestore is 1, and
        /// read in Worker_Completed; execute resets it so an earlier run cannot affect the next.
        /// </summary>
        private bool DeactivateInvalidFileConfiguration;

        public IntegrationManager(DataBases db)
        {
            _dataDB = db;
        }
        /// <summary>
        /// Metoda ustawia zdarzenie wykonywane przed interakcją
        /// </summary>
        public void SetBeforeRunEvent(BeforeRun before)
        {
            beforeRun = before;
        }
        /// <summary>
        /// Metoda ustawia zdarzenie aktualizujące postęp wykonywania pracy
        /// </summary>
        public void SetUpdateStatusEvent(UpdateStatus update)
        {
            updateStatus = update;
        }
        /// <summary>
        /// Metoda ustawia zdarzenie wykonywane po zakończeniu pracy
        /// </summary>
        public void SetAfterCompleteEvent(AfterComplete after)
        {
            afterComplete = after;
        }
        /// <summary>
        /// Metoda przeprowadza wskazaną operację
        /// </summary>
        public void execute(Operation operation)
        {
            // beforeRun fires before the owner is disabled and the form is shown.
            if (beforeRun != null)
            {
                beforeRun();
            }

            _operation = operation;
            DeactivateInvalidFileConfiguration = false;
            progress = new ProgressForm();
            progress.Text = "Trwa operacja integracji. Proszę czekać...";
            // Show(Owner) is modeless, so the owner is disabled to block input until
            // Worker_Completed re-enables it.
            Owner.Enabled = false;
            progress.Show(Owner);
            AppWorker worker = new AppWorker(new DoWorkEventHandler(Worker_RunQuery),
                                        new ProgressChangedEventHandler(Worker_ProgressChanged),
                                        new RunWorkerCompletedEventHandler(Worker_Completed));
            worker.runWorker(null);
        }

        /// <summary>
        /// Reads the operation stored by execute. A DataBases exception is replaced by a new
        /// Exception whose message prefixes the original message; the original exception is not
        /// attached as its inner exception.
        /// </summary>
        private void Worker_RunQuery(object sender, DoWorkEventArgs e)
        {
            try
            {
                AppWorker w = sender as AppWorker;
                if (_operation == Operation.Restore)
                {
                    _dataDB.RestoreSettings(w);
                }
                else if (_operation == Operation.Destroy)
                {
                    _dataDB.DestroySettings(w);
                }
            }
            catch (Exception ex)
            {
                if (DataBases.StageRestore == 1)
                {
                    //dalszy ciąg operacji nie będzie wykonany na nieprawidłowo wersjonowanym pliku konfiguracji
                    DeactivateInvalidFileConfiguration = true;
                }

                throw new Exception("Napotkano problem:\n" + ex.Message);
            }
        }

        void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Reports without ProgressIntegrationData in UserState, or arriving after the form is
            // gone, are ignored.
            if (progress != null && e.UserState is ProgressIntegrationData)
            {
                progress.SetProgressData((ProgressIntegrationData)e.UserState);
            }
        }

        void Worker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // AllowClose must be set before Close, because the form cancels any closing while it
            // is false.
            if (progress != null)
            {
                progress.AllowClose = true;
                progress.Close();
            }
            Owner.Enabled = true;
            Owner.BringToFront();

            // At restore stage 1 the user may deactivate the temporary settings, and the code then
            // falls through to afterComplete(false). Any other error shows its messages and calls
            // afterComplete(true) before returning.
            if (e.Error != null)
            {
                if (DeactivateInvalidFileConfiguration == true)
                {
                    if (MessageWindow.Show("Nieprawidłowa wersja pliku konfiguracji", "Nie można przywrócić konfiguracji baz danych RALSAVEL.\nPlik konfiguracji nieczytelny. \n\nDeaktywować nieczytelny plik?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        DataBases.DeactivateTempSettings(); 
                    }
                }
                else
                {
                    // Joins the messages of the error, its inner exception and that exception's
                    // inner exception, one per line, skipping missing levels.
                    System.Text.StringBuilder concat = new System.Text.StringBuilder();
                    if (e.Error.Message != null) concat.Append(e.Error.Message).Append("\n");
                    if (e.Error.InnerException != null && e.Error.InnerException.Message != null)
                        concat.Append(e.Error.InnerException.Message).Append("\n");
                    if (e.Error.InnerException != null && e.Error.InnerException.InnerException != null && e.Error.InnerException.InnerException.Message != null)
                        concat.Append(e.Error.InnerException.InnerException.Message).Append("\n");

                    MessageWindow.Show("Nieoczekiwany wyjątek", "Wystąpił błąd integracji:\n" + concat.ToString(), MessageBoxIcon.Hand);
                    if (afterComplete != null)
                    {
                        afterComplete(true);
                    }
                    return;                
                }
            }
            if (afterComplete != null)
            {
                afterComplete(false);
            }
        }
    }
}
