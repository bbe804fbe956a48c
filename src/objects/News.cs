/*
 * Holds a feed item's title, link, description and publication time; the constructor takes all
 * four and replaces the field defaults.
 */
using System;

namespace RenneBex.objects
{
    class News
    {
        public string title = "";
        public string link = "";
        public string description = "";
        public DateTime pubDate = DateTime.Now;
        public News(string title, string link, string description, DateTime pubDate)
        {
            this.title = title;
            this.link = link;
            this.description = description;
            this.pubDate = pubDate;
        }
    }
}
