using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using fmInterfaceBase.Commands;
using fmWPFApp.Commands;
using fmWPFApp.UserInterface;
using Sylenix.Dental;
using Sylenix.Utils;

namespace fmWPFApp.LinkItem
{
    /// <summary>
    /// Gives the links of a message type: the commands that the user interface description
    /// names for it (&lt;Link message="type" command="name"/&gt;).
    /// </summary>
    public class LinkItemManager
    {
        private static LinkItemManager sInstance;

        public static LinkItemManager Instance => sInstance ?? (sInstance = new LinkItemManager());

        /// <summary>The links for the message type; empty when there are none.</summary>
        public List<LinkItem> GetLinkItems(MessageTypes messageType, LocString message = null)
        {
            List<LinkItem> links = new List<LinkItem>();
            string type = messageType.ToString();
            foreach (XElement link in UserInterfaceBuilder.GetInstance().Elements("Link")
                .Where(e => string.Equals((string)e.Attribute("message"), type, StringComparison.OrdinalIgnoreCase)))
            {
                CommandEntry entry = CommandEntryBuilder.Instance.FindCommandEntry((string)link.Attribute("command"));
                if (entry != null)
                {
                    string text = (string)link.Attribute("text") ?? entry.GetLabel(Globals.GetInstance()?.GetCommandContext())?.GetString() ?? entry.ID;
                    links.Add(new LinkItem(text, WPFCommandUtil.GetAppCommand(entry)));
                }
            }
            return links;
        }

        internal void Clear()
        {
            sInstance = null;
        }
    }
}
