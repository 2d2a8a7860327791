/*
 * A ToolStripButton that carries a URL string; Url reads and writes the public UrlAddress field,
 * so both names share one value.
 */
using System;
using System.Windows.Forms;


namespace CustomTools2
{
    public class ToolStripSearchButton : ToolStripButton
    {
        public String UrlAddress;

        public ToolStripSearchButton()
        {

        }

 
        public string Url
        {
            get { return UrlAddress; }
            set { UrlAddress = value; }

       }

    }
}
