using System.Collections.Generic;

namespace ELDEREX
{
    /// <summary>
    /// Provides singleton functionality for logging messages.
    /// </summary>
    public sealed class SingletonLog
    {
        /// <summary>
        /// Created lazily on first access with no locking, so access is meant to stay on a single
        /// thread.
        /// </summary>
        private static SingletonLog instance;
        private List<string> lst_keys;

        /// <summary>
        /// Clears all logged messages from the internal list.
        /// </summary>
        public void Clear()
        {
            // The log is shared by every caller in the process and keeps growing until it is
            // cleared.
            this.lst_keys.Clear();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SingletonLog"/> class.
        /// This constructor is private to enforce the singleton pattern.
        /// </summary>
        private SingletonLog()
        {
            this.lst_keys = new List<string>();
        }

        /// <summary>
        /// Adds a log message to the internal list.
        /// </summary>
        /// <param name="text">The log message to be added.</param>
        public void AddLog(string text)
        {
            this.lst_keys.Add(text);
        }

        /// <summary>
        /// Gets the singleton instance of the <see cref="SingletonLog"/> class.
        /// </summary>
        public static SingletonLog Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SingletonLog();
                }
                return instance;
            }
        }

        /// <summary>
        /// Retrieves all logged messages.
        /// </summary>
        /// <returns>An array of logged message strings.</returns>
        public string[] GetLogs()
        {
            // Returns a copy, so adding to the log later does not change arrays already handed
            // out.
            return this.lst_keys.ToArray();
        }
    }
}
