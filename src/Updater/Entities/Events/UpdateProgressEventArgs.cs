/*
 * Carries an update's raw progress value and its percentage to handlers.
 */
using System;

namespace Updater.Entities.Events
{
    public class UpdateProgressEventArgs : EventArgs
    {
        public int Progress { get; set; }

        public double ProgressInPercent { get; set; }
    }
}
