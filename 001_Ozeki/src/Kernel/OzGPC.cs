using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// A part of a GUI page (a control or a group of them). The page itself is drawn by the web GUI
    /// outside the back end, which reads the parts and hands the user's actions back to them.
    /// </summary>
    public class OzGPC : IDisposable
    {
        public readonly object SYNC = new object();

        readonly List<string> _classes = new List<string>();

        public bool IsDisposed { get; protected set; }

        public OzCSS CSS { get; } = new OzCSS();

        /// <summary>
        /// A part shown when the user points at this one.
        /// </summary>
        internal OzGPC ToolTip { get; set; }

        internal IEnumerable<string> Classes
        {
            get { return _classes; }
        }

        public void AddClass(string cssClass)
        {
            _classes.Add(cssClass);
        }

        /// <summary>
        /// Sends the changed style to the page.
        /// </summary>
        public void CSSUpdate()
        {
        }

        /// <summary>
        /// Sends the changed state to the page.
        /// </summary>
        public void Refresh()
        {
        }

        /// <summary>
        /// The style sheets and scripts that the page loads for this part.
        /// </summary>
        protected virtual List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>();
        }

        public virtual void Dispose()
        {
            IsDisposed = true;
        }
    }
}
