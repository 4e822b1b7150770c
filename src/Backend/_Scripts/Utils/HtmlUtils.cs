/*
 * Turns HTML into plain text by deleting tags with a non-greedy regex and then replacing three
 * entities. Tags are removed first, so encoded text such as "&lt;b&gt;" ends up as "<b>" and
 * stays.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Sydenor.Utils
{
  public static class HtmlUtils {
    private static readonly Dictionary<string, string> htmlEntities = new Dictionary<string, string> {
      {"&lt", "<"},
      {"&gt", ">"},
      {"&nbsp", " "}
    };

    public static string StripHtml(string htmlString) {
      if (string.IsNullOrEmpty(htmlString)) {
        return string.Empty;
      }

      htmlString = RemoveHtmlTags(htmlString);
      htmlString = ReplaceHtmlEntities(htmlString);

      return htmlString;
    }

    private static string ReplaceHtmlEntities(string htmlString) {
      foreach (string key in htmlEntities.Keys) {
        // The semicolon form is replaced first, so "&lt;" becomes "<" without a stray ";"; the
        // bare form is handled afterwards.
        htmlString = htmlString.Replace(key + ";", htmlEntities[key]);
        htmlString = htmlString.Replace(key, htmlEntities[key]);
      }

      return htmlString;
    }

    private static string RemoveHtmlTags(this string htmlstring) {
      // The pattern also matches line breaks inside a tag; for example, "<b>hi</b>" becomes "hi".
      return Regex.Replace(htmlstring, "<(.|\\n)*?>", string.Empty);
    }
  }
}
