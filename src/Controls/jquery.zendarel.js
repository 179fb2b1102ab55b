/*
 * Zendarel's own additions to jQuery. The build appends them to jQuery 1.12.4 (npm package "jquery")
 * in the resource JQUERY_SCRIPT. They use jQuery, never $, which JQueryBrowser hands back to the page.
 */
(function (jQuery) {
    // The elements that match the selector now. JQueryBrowser reads Length and Item(i), the i-th
    // element, by late binding; [i] is a jQuery object over the i-th element.
    jQuery._live = function (selector) {
        var matches = jQuery(selector), list = { Length: matches.length };
        list.Item = function (i) { return matches[i]; };
        for (var i = 0; i < matches.length; i++) list[i] = matches.eq(i);
        return list;
    };

    // The i-th element of a jQuery object, read by JQueryContext.
    jQuery.fn.item = function (i) { return this[i]; };
})(jQuery);
