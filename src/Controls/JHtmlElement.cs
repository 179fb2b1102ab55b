using System.Drawing;
using System.Windows.Forms;

namespace Zendarel.Controls
{
    /// <summary>
    /// A page element of a JQueryBrowser, which the browser frames with the highlight div it appends
    /// to every loaded page.
    /// </summary>
    public class JHtmlElement
    {
        private readonly HtmlElement m_Element;
        private readonly JQueryBrowser m_Browser;

        public JHtmlElement(HtmlElement element, JQueryBrowser browser)
        {
            m_Element = element;
            m_Browser = browser;
        }

        /// <summary>
        /// If enabled, shows the highlight div as a frame over the element's bounds on the page;
        /// otherwise hides it.
        /// </summary>
        public void Highlight(bool enabled)
        {
            if (m_Browser.Document == null) return;

            Rectangle bounds = m_Element.OffsetRectangle;
            for (HtmlElement parent = m_Element.OffsetParent; parent != null; parent = parent.OffsetParent)
                bounds.Offset(parent.OffsetRectangle.Location);

            foreach (HtmlElement div in m_Browser.Document.GetElementsByTagName("div"))
            {
                if (div.GetAttribute("className") != JQueryBrowser.JQUERY_SELECTED_CLASS) continue;

                div.Style = enabled
                    ? string.Format("position:absolute;z-index:9999;border:2px solid red;left:{0}px;top:{1}px;width:{2}px;height:{3}px",
                        bounds.X, bounds.Y, bounds.Width, bounds.Height)
                    : "display:none";
            }
        }
    }
}
