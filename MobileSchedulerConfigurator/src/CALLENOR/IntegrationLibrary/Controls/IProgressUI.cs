using System;

namespace CALLENOR.IntegrationLibrary.Controls
{
    /// <summary>
    /// Interface describing Progress Bar methods
    /// </summary>
    public interface IProgressUI
    {
        /// <summary>
        /// Shows progess bar control
        /// </summary>
        void ShowProgressBar();

        /// <summary>
        /// Hides progess bar control
        /// </summary>
        void HideProgressBar();

        /// <summary>
        /// Sets maximum values of the progress bar.
        /// Minimum is equal 0.
        /// </summary>
        /// <param name="max">Maximum value for progress bar</param>
        void SetProgressMax(int max);

        /// <summary>
        /// Sets the current position of progress bar.
        /// </summary>
        /// <param name="value">Value to set in progress bar</param>
        void SetProgressValue(int value);
    }
}
