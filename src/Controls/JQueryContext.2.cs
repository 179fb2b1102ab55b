/*
 * Reads and changes one element, or the elements a jQuery selector matches, inside a WinForms
 * HtmlDocument. Each instance holds a document, a selector string and optionally a script object;
 * accessors that have the object call its DOM members (tagName, getAttribute, innerText,
 * innerHTML) by late-bound reflection, and otherwise build a jQuery script around the selector and
 * pass it to HtmlHelper.Select or Execute. NextAll and SelectNodes return new contexts that carry
 * both a derived selector and the matched object, so later reads on them take the direct path.
 * Most accessors swallow exceptions and return an empty string; only the attribute getter reports
 * them through OnError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Zendarel.Controls
{
    using System.Reflection;

    using Zendarel.Exceptions;
    using Zendarel.Helpers;

    public class JQueryContext
    {
        /// <summary>
        /// Raised only by Attr(string) when its read throws; the handler receives the exception and
        /// the method still returns an empty string.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> OnError;

        /// <summary>
        /// Builds the empty context that SelectSingleNode returns when nothing matches; IsEmpty
        /// reports true for it.
        /// </summary>
        private JQueryContext()
        {
            Document = null;
            JQueryScript = null;
            JSObject = null;
        }

        /// <summary>
        /// jsObject may be null, in which case every accessor falls back to building a script from
        /// the selector.
        /// </summary>
        public JQueryContext(HtmlDocument document, string jQueryScript, object jsObject)
        {
            Document = document;
            JQueryScript = jQueryScript;
            JSObject = jsObject;
        }

        public JQueryContext(HtmlDocument document, string jQueryScript)
            : this(document, jQueryScript, null)
        {
        }

        /// <summary>
        /// Placed between single quotes as $('...') in every script this class builds, including
        /// those for contexts that also hold a JSObject.
        /// </summary>
        public string JQueryScript { get; private set; }

        public HtmlDocument Document { get; private set; }

        /// <summary>
        /// When non-null, TagName, Attr, Text and Html use this object directly instead of the
        /// selector; Css, the event methods and traversal always use the selector.
        /// </summary>
        public object JSObject { get; private set; }

        public string TagName()
        {
            try
            {
                if (JSObject != null)
                {
                    // Read as a property by name through reflection; a null result becomes an
                    // empty string.
                    var tagName = JSObject.GetType().InvokeMember("tagName", BindingFlags.GetProperty, null, JSObject, null);
                    return tagName != null ? tagName.ToString() : string.Empty;
                }
                else
                {
                    if (Document == null)
                    {
                        return string.Empty;
                    }

                    // The inner try/catch keeps a selector that matches nothing, where get(0) is
                    // undefined, from failing the script itself.
                    var script = string.Format(
                        @"try
                          {{
                             $('{0}').get(0).tagName;
                          }}
                         catch(e)
                         {{}}", this.JQueryScript);

                    // If Select returns null, ToString throws and the outer catch turns that into
                    // an empty string.
                    return HtmlHelper.Select(Document, script).ToString();
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        public string Attr(string attrName)
        {
            try
            {
                if (JSObject != null)
                {
                    // getAttribute is called with the name as its single argument; a missing
                    // attribute gives null, which becomes an empty string.
                    var attrValue = JSObject.GetType().InvokeMember("getAttribute", BindingFlags.InvokeMethod, null, JSObject, new object[] { attrName });
                    return attrValue != null ? attrValue.ToString() : string.Empty;
                }
                else
                {
                    if (Document == null)
                    {
                        return string.Empty;
                    }

                    // attrName is placed between single quotes as given, as the setter does.
                    var script = string.Format(
                        @"try
                          {{
                             $('{0}').attr('{1}');
                          }}
                          catch(e)
                          {{
                          }}", this.JQueryScript, attrName);
                    return HtmlHelper.Select(Document, script).ToString();
                }
            }
            catch (Exception ex)
            {
                // Checked because an event with no subscribers is null.
                if (OnError != null)
                {
                    OnError(this, new ExceptionEventArgs { Error = ex });
                }

                return string.Empty;
            }
        }

        public void Attr(string attrName, string value)
        {
            try
            {
                if (JSObject != null)
                {
                    // Writes straight to the held element, so no script is built and the document
                    // is not needed.
                    JSObject.GetType().InvokeMember("setAttribute", BindingFlags.InvokeMethod, null, JSObject, new object[] { attrName, value });
                }
                else
                {
                    if (Document == null)
                    {
                        return;
                    }

                    // attrName is placed between single quotes as given; value is escaped for the
                    // script string.
                    var script = string.Format(
                        @"try
                          {{
                             $('{0}').attr('{1}','{2}');
                          }}
                          catch(e)
                          {{
                          }}", this.JQueryScript, attrName, EscapeScript(value));

                    // Execute is used here because no value is wanted back.
                    HtmlHelper.Execute(Document, script);
                }
            }
            catch
            {
            }
        }

        public string Text()
        {
            try
            {
                if (JSObject != null)
                {
                    // innerText is read as a property with an empty argument array, the same as
                    // passing none.
                    var text = JSObject.GetType().InvokeMember("innerText", BindingFlags.GetProperty, null, JSObject, new object[] { });
                    return text != null ? text.ToString() : string.Empty;
                }
                else
                {
                    if (Document == null)
                    {
                        return string.Empty;
                    }

                    var script = string.Format(
                        @"try
                          {{
                             $('{0}').text();
                          }} catch(e)
                          {{

                          }}", this.JQueryScript);
                    return HtmlHelper.Select(Document, script).ToString();
                }
            }
            catch
            {
                return string.Empty;
            }
        }

        public void Text(string newText)
        {
            try
            {
                if (JSObject != null)
                {
                    JSObject.GetType().InvokeMember("innerText", BindingFlags.SetProperty, null, JSObject, new object[] { newText });
                }
                else
                {
                    // The text goes between double quotes; EscapeScript escapes both quote kinds,
                    // so He said "hi" becomes He said \"hi\".
                    var script = string.Format(
                        @"try
                          {{
                             $('{0}').text(""{1}"");
                          }} catch(e)
                          {{

                          }}", this.JQueryScript, EscapeScript(newText));

                    // Select is only used to run the script; the string from ToString is
                    // discarded.
                    HtmlHelper.Select(Document, script).ToString();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses the selector even when a JSObject is held, so a context from NextAll or SelectNodes
        /// relies on its derived selector here.
        /// </summary>
        public string Css(string propertyName)
        {
            try
            {
                if (Document == null)
                {
                    return string.Empty;
                }

                var script = string.Format(
                    @"try
                      {{
                         $('{0}').css('{1}');
                      }} 
                      catch(e)
                      {{
                      }}",
                    this.JQueryScript,
                    propertyName);

                return HtmlHelper.Select(Document, script).ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        public void Css(string propertyName, string newValue)
        {
            try
            {
                // propertyName and newValue are placed between single quotes as given.
                var script = string.Format(
                    @"try
                      {{
                         $('{0}').css('{1}','{2}');
                      }} 
                      catch(e)
                      {{

                      }}",
                    this.JQueryScript,
                    propertyName,
                    newValue);

                HtmlHelper.Select(Document, script).ToString();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Has no try/catch, so failures from reflection or HtmlHelper reach the caller.
        /// </summary>
        public string Html()
        {
            if (JSObject != null)
            {
                var html = JSObject.GetType().InvokeMember("innerHTML", BindingFlags.GetProperty, null, JSObject, new object[] { });
                return html != null ? html.ToString() : string.Empty;
            }
            else
            {
                var script = string.Format(@"$('{0}').html()", this.JQueryScript);
                return HtmlHelper.Select(Document, script).ToString();
            }
        }

        public void Html(string newHtml)
        {
            if (JSObject != null)
            {
                JSObject.GetType().InvokeMember("innerHTML", BindingFlags.SetProperty, null, JSObject, new object[] { newHtml });
            }
            else
            {
                // The markup is escaped before being placed between single quotes, so a quote in
                // an attribute value such as class='x' becomes \'.
                var script = string.Format(@"$('{0}').html('{1}')", this.JQueryScript, EscapeScript(newHtml));
                HtmlHelper.Select(Document, script).ToString();
            }
        }

        /// <summary>
        /// Runs jQuery's click on every element the selector matches, regardless of any held
        /// JSObject; the other event and visibility methods below do the same.
        /// </summary>
        public void Click()
        {
            var script = string.Format(@"$('{0}').click()", this.JQueryScript);
            HtmlHelper.Execute(Document, script);
        }

        public void DoubleClick()
        {
            var script = string.Format(@"$('{0}').dblclick()", this.JQueryScript);
            HtmlHelper.Execute(Document, script);
        }

        public void Hide()
        {
            var script = string.Format(@"$('{0}').hide()", this.JQueryScript);
            HtmlHelper.Execute(Document, script);
        }

        public void Show()
        {
            var script = string.Format(@"$('{0}').show()", this.JQueryScript);
            HtmlHelper.Execute(Document, script);
        }

        public void KeyDown()
        {
            var script = string.Format(@"$('{0}').keydown()", this.JQueryScript);
            HtmlHelper.Execute(Document, script);
        }

        public void KeyPress()
        {
            var script = string.Format(@"$('{0}').keypress()", this.JQueryScript);
            HtmlHelper.Execute(Document, script);
        }

        public void KeyUp()
        {
            var script = string.Format(@"$('{0}').keyup()", this.JQueryScript);
            HtmlHelper.Execute(Document, script);
        }

        /// <summary>
        /// Passes an empty filter, so the sibling directly after each match is taken unfiltered.
        /// </summary>
        public JQueryContext Next()
        {
            return Next(string.Empty);
        }

        public JQueryContext Next(string jQueryExpression)
        {
            // Returns the first collected sibling or null, unlike SelectSingleNode, which returns
            // an empty context.
            var nodeList = this.NextAll(jQueryExpression);
            if (nodeList != null && nodeList.Count > 0)
            {
                return nodeList[0];
            }
            else
            {
                return null;
            }
        }

        public List<JQueryContext> NextAll()
        {
            return NextAll(string.Empty);
        }

        public List<JQueryContext> NextAll(string jQueryExpression)
        {
            var nodeList = new List<JQueryContext>();
            // jQueryExpression is inserted without quotes, so it is evaluated as a script
            // expression; an empty string gives next() with no filter.
            var selector = HtmlHelper.Select(this.Document, string.Format(@"$('{0}').next({1})", this.JQueryScript, jQueryExpression));
            // The length of the returned jQuery object is read reflectively; a null length leaves
            // the list empty.
            var length = selector.GetType().InvokeMember("length", BindingFlags.GetProperty, null, selector, new object[] { });
            if (length != null)
            {
                // The length comes back as a late-bound value, so it is turned into text and
                // parsed to get the loop count.
                var count = int.Parse(length.ToString());
                for (var i = 0; i < count; i++)
                {
                    // get(i) yields the DOM element, kept as the new context's JSObject so its
                    // reads take the direct path.
                    var node = selector.GetType().InvokeMember("get", BindingFlags.InvokeMethod, null, selector, new object[] { i });
                    // The filter is "*" when no expression is given; otherwise the expression is
                    // evaluated in the page and its text used, once per iteration.
                    var filter = string.IsNullOrEmpty(jQueryExpression) ? "*" : HtmlHelper.Select(this.Document, jQueryExpression).ToString();
                    // With selector #menu li, no expression and i = 0, this gives "#menu li +
                    // *:eq(0)".
                    var nodeExpression = string.Format(@"{0} + {1}:eq({2})", this.JQueryScript, filter, i);
                    nodeList.Add(new JQueryContext(Document, nodeExpression, node));
                }
            }

            return nodeList;
        }

        public List<JQueryContext> SelectNodes(string jQueryExpression)
        {
            var nodeList = new List<JQueryContext>();
            try
            {
                // find searches descendants of the matched elements; the expression is placed
                // between single quotes.
                var selector = HtmlHelper.Select(Document, string.Format(@"$('{0}').find('{1}')", JQueryScript, jQueryExpression));
                var length = selector.GetType().InvokeMember("length", BindingFlags.GetProperty, null, selector, new object[] { });
                if (length != null)
                {
                    var count = int.Parse(length.ToString());
                    for (var i = 0; i < count; i++)
                    {
                        var node = selector.GetType().InvokeMember("get", BindingFlags.InvokeMethod, null, selector, new object[] { i });
                        // With selector #list, expression li and i = 2, this gives "#list
                        // li:eq(2)".
                        var nodeExpression = string.Format(@"{0} {1}:eq({2})", JQueryScript, jQueryExpression, i);
                        nodeList.Add(new JQueryContext(Document, nodeExpression, node));
                    }
                }
            }
            catch
            {
            }

            // After any failure the list holds whatever was added before it, possibly nothing.
            return nodeList;
        }

        public JQueryContext SelectSingleNode(string jQueryExpression)
        {
            // Never returns null; callers test the result with IsEmpty.
            var count = SelectNodes(jQueryExpression);
            if (count.Count > 0)
            {
                return count[0];
            }
            else
            {
                return new JQueryContext();
            }
        }

        public override string ToString()
        {
            // Gives the element's tag name, or an empty string when it cannot be read.
            string tagName = TagName();
            return tagName;
        }

        public override bool Equals(object obj)
        {
            if (obj is JQueryContext)
            {
                JQueryContext instance = obj as JQueryContext;
                // Selectors compare by value and JSObject by reference, so two contexts for the
                // same element reached through different selectors are not equal.
                return this.Document == instance.Document && this.JQueryScript == instance.JQueryScript && this.JSObject == instance.JSObject;
            }
            else
            {
                return false;
            }
        }

        public bool IsEmpty()
        {
            // True for the private constructor's result, and also for a public instance built with
            // a null document, a null or empty selector and no object.
            return this.Document == null && string.IsNullOrEmpty(this.JQueryScript) && this.JSObject == null;
        }

        private static string EscapeScript(string value)
        {
            // Null passes through; string.Format then writes it as an empty string.
            if (value == null)
            {
                return null;
            }

            // Backslashes are doubled first so the backslashes added by later replacements are not
            // doubled again; it's becomes it\'s and a\b becomes a\\b. CR, LF, U+2028 and U+2029
            // become escapes because each ends a script string literal.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\u2028", "\\u2028").Replace("\u2029", "\\u2029");
        }

        public static bool operator ==(JQueryContext a, JQueryContext b)
        {
            // Two nulls are equal; a null left side never equals a non-null right side.
            if (ReferenceEquals(a, null))
            {
                return ReferenceEquals(b, null);
            }

            // When b is null, Equals returns false because null does not pass the type test.
            return a.Equals(b);
        }

        public static bool operator !=(JQueryContext a, JQueryContext b)
        {
            return !(a == b);
        }
    }
}
