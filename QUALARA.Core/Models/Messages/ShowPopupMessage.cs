/*
 * Popup request carrying a title, a content key, a help URL, an optional Action delegate with its
 * button text, and an E911 behavior value.
 */
using System;
using QUALARA.Core.Models.DTO;

namespace QUALARA.Core.Models.Messages
{
    public class ShowPopupMessage : MessageBase
    {
        public string Title { get; set; }
        public string ContentKey { get; set; }
        public string HelpUrl { get; set; }

        public Action Action { get; set; }
        public string ActionText { get; set; }
        public E911AlertBehavior E911AlertBehavior { get; set; }
    }
}
