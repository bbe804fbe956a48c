/*
 * Holds a news entry's title, slug and creation value as three public strings set by the
 * constructor.
 */
namespace RenneBex
{
    class News
    {
        public string title;
        public string slug;
        public string create;
        public News(string title, string slug, string create)
        {
            this.title = title;
            this.slug = slug;
            this.create = create;
        }
    }

}
