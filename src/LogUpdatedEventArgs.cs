using System;

namespace SymeRio
{
    /// <summary>
    /// Carries one line of log text to event subscribers.
    /// </summary>
    public class LogUpdatedEventArgs : EventArgs
    {
        public string Text { get; set; }
    }
}
