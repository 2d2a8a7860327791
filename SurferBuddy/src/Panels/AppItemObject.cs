/*
 * Holds four strings for one item, each empty by default, set through the constructor or set, and
 * joined by ToString into one comma-separated line.
 */
namespace SurferBuddy.Panels
{
    public class AppItemObject
    {
        public string key = "";
        public string label = "";
        public string path = "";
        public string url = "";

        public AppItemObject() { }

        public AppItemObject(string  key,string label, string path, string url)
        {
            this.key = key;
            this.url = url;
            this.label = label;
            this.path = path;
        }
        
        public void set(string key, string label, string path, string url)
        {
            this.key = key;
            this.label = label;
            this.path = path;
            this.url = url;
        }

        /// <summary>
        /// Fields are joined as they stand, so "a","b","c","d" gives "a,b,c,d".
        /// </summary>
        public override string ToString()
        {
            return $"{key},{label},{path},{url}";
        }
    }
}
