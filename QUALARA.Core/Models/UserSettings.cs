/*
 * Preferences for one user: alert sound, press type, location use, Bluetooth behavior when locked,
 * reminders and selected location.
 */
using System;
using System.Collections.Generic;

namespace QUALARA.Core.Models
{
    public class UserSettings
    {
        public string Id { get; set; }
        public int UserId { get; set; }
        public bool AlertSoundEnabled { get; set; }
        public PressTypeSetting PressType { get; set; } = PressTypeSetting.Double;
        public bool UseLocationInAlert { get; set; }

        public bool DisconnectBlutoothWhenScreenLocked { get; set; }

        /// <summary>
        /// Starts as an empty dictionary, so reading it needs no null check unless null is
        /// assigned.
        /// </summary>
        public Dictionary<string, TimeSpan> Reminders { get; set; } = new Dictionary<string, TimeSpan>();
        public int? SelectedLocation { get; set; }

        public int LocationTagId { get; set; }
    }    
}
