using CALLENOR.IntegrationLibrary.Controls;

namespace MobileSchedulerConfigurator
{
    /// <summary>
    /// Represents data with progress information
    /// </summary>
    public class ProgressIntegrationData
    {
        /// <summary>
        /// Main progress bar position
        /// </summary>
        public int ProgressMainValue { get; set; }

        /// <summary>
        /// Main progress bar description
        /// </summary>
        public string ProgressMainText { get; set; }

        /// <summary>
        /// Secondary progress bar position
        /// </summary>
        public int ProgressSecondValue { get; set; }

        /// <summary>
        /// Secondary progress bar description
        /// </summary>
        public string ProgressSecondText { get; set; }

        /// <summary>
        /// Constructor of ProgressIntegrationData class
        /// </summary>
        /// <param name="progressMainText">Main progress bar description</param>
        /// <param name="progressMainValue">Main progress bar position</param>
        /// <param name="progressSecondText">Secondary progress bar description</param>
        /// <param name="progressSecondValue">Secondary progress bar position</param>
        public ProgressIntegrationData(string progressMainText, int progressMainValue, string progressSecondText, int progressSecondValue)
        {
            this.ProgressMainText = progressMainText;
            this.ProgressMainValue = progressMainValue;
            this.ProgressSecondText = progressSecondText;
            this.ProgressSecondValue = progressSecondValue;
        }

        /// <summary>
        /// Constructor of ProgressIntegrationData class
        /// </summary>
        /// <param name="progressMainText">Main progress bar description</param>
        /// <param name="progressMainValue">Main progress bar position</param>
        public ProgressIntegrationData(string progressMainText, int progressMainValue)
        {
            this.ProgressMainText = progressMainText;
            this.ProgressMainValue = progressMainValue;

            // Only the main bar is reported; -1 for the second value marks that bar as not to be
            // updated.
            this.ProgressSecondText = "";
            this.ProgressSecondValue = -1;
        }

        /// <summary>
        /// Constructor of ProgressIntegrationData class
        /// </summary>
        /// <param name="progressSecondValue">Secondary progress bar position</param>
        /// <param name="progressSecondText">Secondary progress bar description</param>
        public ProgressIntegrationData(int progressSecondValue, string progressSecondText)
        {
            this.ProgressMainText = "";
            // Only the secondary bar is reported; -1 for the main value marks that bar as not to
            // be updated. The parameter order (int first) is what tells this overload apart from
            // the main-bar one.
            this.ProgressMainValue = -1;

            this.ProgressSecondText = progressSecondText;
            this.ProgressSecondValue = progressSecondValue;
        }
    }
}
