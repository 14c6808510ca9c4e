/*
 * Builds the view of one alert for the signed-in user from an Alert record: who raised it, when,
 * where, its icon, its coordinates and its chat. The current user's id decides whether the alert
 * counts as raised by that user and which side each chat line falls on. The same alert therefore
 * gives different results for different users.
 */
using QUALARA.Core.Models.DTO;
using QUALARA.Core.Models.Messages;
using Message = QUALARA.Core.Models.DTO.Message;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace QUALARA.Core.Models
{
    public class ActiveAlert
    {
        public int Id { get; set; }
        public AlertType Alert { get; set; }
        public DateTime CanCancelUntil { get; set; }
        public CancellationTokenSource TokenSource { get; set; }
        public bool RaisedByUser { get; set; }
        public int RaisingUserId { get; set; }
        public string RaisingUser { get; set; }
        public string Icon { get; set; }
        public DateTime RaisedAt { get; set; }
        public string Location { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }

        public List<ChatMessage> Chat { get; set; } = new List<ChatMessage>();

        /// <summary>
        /// The icon falls back to an empty string when the alert type has no button settings or
        /// icon.
        /// </summary>
        public static ActiveAlert FromAlert(Alert alert, int currentUserId)
        {
            // Location joins the tag, address, city and state with ", " and skips blank parts, but
            // only when the alert has both a location and a tag. With a blank address and city,
            // the result is just "tag, state". Otherwise Location is the fixed prefix followed by
            // the raising user's contact info. Chat is sorted oldest first. Messages written by
            // currentUserId show "You" as the name and are marked not incoming.
            return new ActiveAlert
            {
                Id = alert.Id,
                Alert = alert.AlertType,
                RaisedAt = alert.CreatedAt,
                Icon = alert.AlertType.ButtonSettings?.Icon?.Icon ?? string.Empty,
                RaisingUser = alert.RaisingUser.FirstName + " " + alert.RaisingUser.LastName,
                RaisingUserId = alert.RaisingUserId,
                RaisedByUser = alert.RaisingUserId == currentUserId,
                Location = alert.Location != null && alert.LocationTag != null
                    ? string.Join(", ", new[] { alert.LocationTag, alert.Location.Address, alert.Location.City, alert.Location.State }.Where(x => !string.IsNullOrWhiteSpace(x)))
                    : "Location default: " + alert.RaisingUser?.ContactInfo?.ToString(),
                Latitude = alert.Latitude,
                Longitude = alert.Longitude,
                Chat = alert.Messages
                    .OrderBy(x => x.CreatedAt)
                    .Select(x => new ChatMessage
                    {
                        Type = "chatMessage",
                        Payload = new ChatMessagePayload
                        {
                            AlertId = x.AlertId,
                            CreatedAt = x.CreatedAt,
                            Id = x.Id,
                            ParticipantFullName = currentUserId == x.UserId ? "You" : x.ParticipantFullName,
                            ParticipantId = x.ParticipantId,
                            UserId = x.UserId,
                            IsIncoming = !(currentUserId == x.UserId),
                            Type = x.MessageType,
                            File = x.File,
                            Latitude = x.Latitude,
                            Longitude = x.Longitude,
                            UserPhoto = x.UserPhoto,
                            Text = x.Text
                        }
                    })
                    .ToList()
            };
        }
    }
}
