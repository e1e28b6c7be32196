/*
 * Pairs a jump list AutomaticDestination with a DateTime so both travel together as one value that
 * cannot change after construction.
 */
using System;
using JumpList.Automatic;

namespace Plugins.CustomTitle
{
    public class AutomaticDestinationWithTimestamp
    {
        private readonly AutomaticDestination _automaticDestination;
        private readonly DateTime _timestamp;

        public AutomaticDestination AutomaticDestination
        {
            get { return this._automaticDestination; }
        }

        public DateTime Timestamp
        {
            get { return this._timestamp; }
        }

        /// <summary>
        /// Stores both arguments as given, with no null check on the destination.
        /// </summary>
        public AutomaticDestinationWithTimestamp(AutomaticDestination automaticDestination, DateTime timestamp)
        {
            this._automaticDestination = automaticDestination;
            this._timestamp = timestamp;
        }
    }
}
