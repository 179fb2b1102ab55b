/*
 * Wraps a jQuery selection expression, the HtmlDocument it runs against and, optionally, one
 * matched element object. Each read or write picks one of two paths. With no JSObject, it formats
 * a jQuery call around JQueryScript and hands it to HtmlHelper. With a JSObject, it calls the DOM
 * member (tagName, getAttribute, innerText, innerHTML) by late-bound reflection. NextAll and
 * SelectNodes build child contexts that carry both the element object and an indexed eq(i) script,
 * so script-only methods such as Click and Css still reach that one element, and string arguments
 * pass through EscapeScript before being spliced into single-quoted literals.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Windows.Forms;
using Zendarel.Helpers;
using Zendarel.Exceptions;

namespace Zendarel.Controls{
    public class JQueryContext{
		/// <summary>
		/// Raised only by the string-returning Attr when its lookup throws; the exception travels
		/// in the Error property and the caller still gets an empty string.
		/// </summary>
		public event EventHandler<ExceptionEventArgs> OnError;
        public static bool operator ==(JQueryContext a, JQueryContext b) {
			// Casting to object keeps this from recursing into the operator; two nulls compare
			// equal, a null left with a non-null right does not, and otherwise Equals decides.
			if ((object)a == null) return (object)b == null;
			return a.Equals(b);
		}

        public static bool operator !=(JQueryContext a, JQueryContext b) { return !(a == b); }

		/// <summary>
		/// Builds the context SelectSingleNode returns when nothing matches, for which IsEmpty is
		/// true.
		/// </summary>
		private JQueryContext() {
			this.Document = null;
			this.JQueryScript = null;
			this.JSObject = null;
		}

		public JQueryContext(HtmlDocument document, string jQueryScript , object jsObject) {
			this.Document = document;
            this.JQueryScript = jQueryScript;
            this.JSObject = jsObject;
        }
        
		public JQueryContext(HtmlDocument document, string jQueryScript): this(document, jQueryScript, null)
        { 
		}

		public string JQueryScript {
			get;
			private set;
		}

		public HtmlDocument Document {
			get;
			private set;
		}

		/// <summary>
		/// When set, getters and setters use this object through reflection instead of running
		/// script, so its presence chooses the code path.
		/// </summary>
		public object JSObject {
			get;
			private set;
		}


		public string TagName() {
			try {
				if (this.JSObject == null) {
					if (this.Document == null) return string.Empty;
					// Only the first matched element's tag is read and lowercased in script, e.g.
					// "$('#a')" becomes "$('#a')[0].tagName.toLowerCase();".
					return HtmlHelper.Select(this.Document, string.Format("{0}[0].tagName.toLowerCase();", this.JQueryScript)).ToString();
				} else {
					// The tagName here comes back as the element reports it, with no lowercasing,
					// so casing can differ from the script path.
					object tagNameValue = this.JSObject.GetType().InvokeMember("tagName", BindingFlags.GetProperty, null, this.JSObject, null);
					return tagNameValue == null ? string.Empty : tagNameValue.ToString();
				}
			}
			catch {
				return string.Empty;
			}
		}

		public string Attr(string attrName) {
			try {
				if (this.JSObject == null) {
					if (this.Document == null) return string.Empty;
					// Escaping stops a quote in the name from closing the literal, e.g. x'y is
					// written as x\'y inside attr('...').
					return  HtmlHelper.Select(this.Document, string.Format("{0}.attr('{1}');", this.JQueryScript, EscapeScript(attrName))).ToString();
				}else {
					// No script text is built on this path, so the raw attrName goes to
					// getAttribute unescaped.
					object attrValue =  this.JSObject.GetType().InvokeMember("getAttribute", BindingFlags.InvokeMethod, null, this.JSObject,new object[]{attrName});				
					return attrValue == null ? string.Empty : attrValue.ToString();
				}
			}
			catch (Exception err) {
				if (this.OnError != null) {
					this.OnError(this, new ExceptionEventArgs() { Error = err });
				}
				return string.Empty;
			}
		}

		public void Attr(string attrName, string value){
			try {
				if (this.JSObject == null) {
					if (this.Document == null) return ;
					// Failures in the setter are swallowed; OnError is not raised here.
					HtmlHelper.Execute(this.Document, string.Format("{0}.attr('{1}','{2}');", this.JQueryScript, EscapeScript(attrName), EscapeScript(value)));
				} else {
					object attrValue = this.JSObject.GetType().InvokeMember("setAttribute", BindingFlags.InvokeMethod, null, this.JSObject, new object[] { attrName, value });
				}
			}
			catch {
			}
		}

		public string Text() {
			try {
				if (this.JSObject == null) {
					if (this.Document == null) return string.Empty;
					return HtmlHelper.Select(this.Document, string.Format("{0}.text();", this.JQueryScript)).ToString();
				} else {
					object text = this.JSObject.GetType().InvokeMember("innerText", BindingFlags.GetProperty, null, this.JSObject, new object[] { });
					return text == null ? string.Empty : text.ToString();
				}
			}
			catch {
				return string.Empty;
			}
		}

		public void Text(string newText) {
			try {
				if (this.JSObject == null) {
					// The converted result is discarded; the call is made only for its effect on
					// the page.
					HtmlHelper.Select(this.Document, string.Format("{0}.text('{1}');", this.JQueryScript, EscapeScript(newText))).ToString();
				} else {
					object text = this.JSObject.GetType().InvokeMember("innerText", BindingFlags.SetProperty, null, this.JSObject, new object[] { newText });
				}
			}
			catch {
			}
		}

		/// <summary>
		/// Css always runs as script, even when JSObject is set, so it depends on JQueryScript
		/// naming the right element.
		/// </summary>
		public string Css(string propertyName) {
			try {
				if (this.Document == null) return string.Empty;
				return HtmlHelper.Select(this.Document, string.Format("{0}.css('{1}');", this.JQueryScript, EscapeScript(propertyName))).ToString();
			}
			catch {
				return string.Empty;
			}
		}

		public void Css(string propertyName, string newValue) {
			try {
				HtmlHelper.Select(this.Document, string.Format("{0}.css('{1}','{2}');", this.JQueryScript, EscapeScript(propertyName), EscapeScript(newValue))).ToString();
			}
			catch {
			}
		}

		/// <summary>
		/// Unlike the other getters, Html has no catch, so any exception from HtmlHelper or the
		/// reflected call reaches the caller.
		/// </summary>
		public string Html() {
			if (this.JSObject == null) {
				return HtmlHelper.Select(this.Document, string.Format("{0}.html();", this.JQueryScript)).ToString();
			} else {
				object text =this.JSObject.GetType().InvokeMember("innerHTML", BindingFlags.GetProperty, null, this.JSObject, new object[] { });
				return text == null ? string.Empty : text.ToString();
			}
		}

		public void Html(string newHtml) {
			if (this.JSObject == null) {
				HtmlHelper.Select(this.Document, string.Format("{0}.html('{1}');", this.JQueryScript, EscapeScript(newHtml))).ToString();
			} else {
				object text =this.JSObject.GetType().InvokeMember("innerHTML", BindingFlags.SetProperty, null, this.JSObject, new object[] { newHtml });
			}
		}

		public void Click() {
			// Event and visibility methods run only as script on JQueryScript, whatever JSObject
			// holds.
			HtmlHelper.Execute(this.Document, string.Format("{0}.click();", this.JQueryScript));
		}

		public void DoubleClick() {
			HtmlHelper.Execute(this.Document, string.Format("{0}.dblclick();", this.JQueryScript));
		}

		public void Hide() {
			HtmlHelper.Execute(this.Document, string.Format("{0}.hide();", this.JQueryScript));
		}

		public void Show() {
			HtmlHelper.Execute(this.Document, string.Format("{0}.show();", this.JQueryScript));
		}

		public void KeyDown() {
			HtmlHelper.Execute(this.Document, string.Format("{0}.keydown();", this.JQueryScript));
		}

		public void KeyPress() {
			HtmlHelper.Execute(this.Document, string.Format("{0}.keypress();", this.JQueryScript));
		}

		public void KeyUp() {
			HtmlHelper.Execute(this.Document, string.Format("{0}.keyup();", this.JQueryScript));
		}

		public JQueryContext Next() {
			// Passes an empty filter string to NextAll and returns its first entry, or null when
			// there is none.
			return this.Next("");
		}

		public JQueryContext Next(string jQueryExpression) {
			List<JQueryContext> contextList = this.NextAll(jQueryExpression);
			if (contextList != null && contextList.Count > 0) {
				return contextList[0];
			}
			return null;
		}

		public List<JQueryContext> NextAll() {
			return this.NextAll("");
		}

		public List<JQueryContext> NextAll(string jQueryExpression) {
			List<JQueryContext> contextList = new List<JQueryContext>();
			if (this.Document == null) return contextList;
			object jsObject = HtmlHelper.Select(this.Document , string.Format("{0}.nextAll('{1}');", this.JQueryScript, EscapeScript(jQueryExpression)));
			// The script result is treated as an indexable collection: length is read once, then
			// item(i) fetches each element.
			object lengthValue = jsObject.GetType().InvokeMember("length", BindingFlags.GetProperty, null, jsObject , new object[] { });
			if (lengthValue != null) {
				int length = int.Parse(lengthValue.ToString());
				for (int i = 0; i < length; i++) {
					object item = jsObject.GetType().InvokeMember("item", BindingFlags.InvokeMethod, null, jsObject, new object[] { i });
					// For script "$('li:first')", expression "li" and i = 2, the child script is
					// "$('li:first').nextAll('li').eq(2)", letting script-only methods target that
					// element.
					string itemJQueryScript = string.Format("{0}.nextAll('{1}').eq({2})", this.JQueryScript, EscapeScript(jQueryExpression), i);
					contextList.Add(new JQueryContext(this.Document , itemJQueryScript, item));
				}
			}
			return contextList;
		}

		public List<JQueryContext> SelectNodes(string jQueryExpression) {
			List<JQueryContext> contextList = new List<JQueryContext>();
			try {
				// Same pattern as NextAll but with find, and the catch returns whatever was
				// collected before a failure, possibly an empty list.
				object jsObject = HtmlHelper.Select(this.Document, string.Format("{0}.find('{1}');", this.JQueryScript, EscapeScript(jQueryExpression)));
				object lengthValue = jsObject.GetType().InvokeMember("length", BindingFlags.GetProperty, null, jsObject, new object[] { });
				if (lengthValue != null) {
					int length = int.Parse(lengthValue.ToString());
					for (int i = 0; i < length; i++) {
						object item = jsObject.GetType().InvokeMember("item", BindingFlags.InvokeMethod, null, jsObject, new object[] { i });
						string itemJQueryScript = string.Format("{0}.find('{1}').eq({2})", this.JQueryScript, EscapeScript(jQueryExpression), i);
						contextList.Add(new JQueryContext(this.Document, itemJQueryScript, item));
					}
				}
			}
			catch {
			}
			return contextList;
		}

		public JQueryContext SelectSingleNode(string jQueryExpression) {
			List<JQueryContext> contextList = this.SelectNodes(jQueryExpression);
			// Returns an empty context rather than null, unlike Next, so callers test IsEmpty.
			if (contextList.Count > 0) {
				return contextList[0];
			} else {
				return new JQueryContext();
			}
		}

        /// <summary>
        /// Goes through TagName, so it yields a tag name or an empty string and never throws.
        /// </summary>
        public override string ToString() { return this.TagName(); }

        public override bool Equals(object obj) {
            if (obj is JQueryContext) {
				JQueryContext c = obj as JQueryContext;
				// JSObject is typed object, so it compares by reference; JQueryScript compares by
				// string value.
				return this.Document == c.Document && this.JQueryScript == c.JQueryScript && this.JSObject == c.JSObject;
            } else {
                return false;
            }
        }

		public bool IsEmpty() {
			return this.Document == null && string.IsNullOrEmpty(this.JQueryScript) && this.JSObject == null;
		}

		private static string EscapeScript(string value) {
			if (string.IsNullOrEmpty(value)) return value;
			// Backslashes are doubled first so the ones added for quotes and line breaks are not
			// doubled again, e.g. a'b\c becomes a\'b\\c; null or empty input is returned
			// unchanged.
			return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
		}
    }
}
