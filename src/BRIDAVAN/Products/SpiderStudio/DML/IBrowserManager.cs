using Zendarel.Controls;

namespace BRIDAVAN.Products.SpiderStudio.DML
{
    /// <summary>
    /// The host's named browsers, beside the default one, that a script may ask for.
    /// </summary>
    public interface IBrowserManager
    {
        bool Has(string name);

        JQueryBrowser Get(string name);

        /// <summary>
        /// Creates a browser kept under the name and shown under the caption.
        /// </summary>
        JQueryBrowser Create(string name, string caption);
    }
}
