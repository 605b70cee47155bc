/*
 * Acts as a browser session against the site at Root, keeping cookies in one HttpClient and the
 * last full page in Html. Get and Post go through Read, which stores the response and updates Html
 * only for ordinary pages, not for downloads or callback answers. Post rebuilds the form from Html
 * with Fields and sends it to the last Url, so it must follow a Get of a page with a form.
 * Callback and GridCommand build on Post, and GridCommand splices the grid's new markup into Html
 * so Rows and Text see the current grid. Tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A browser session on the started site: pages, their forms, postbacks and callbacks.</summary>
public class Site
{
    public const string Root = "http://127.0.0.1:8080/";
    /// <summary>
    /// The cookie container keeps the sign-in between requests. Redirects are followed, so Response
    /// holds the final page.
    /// </summary>
    public readonly HttpClient Client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true });
    /// <summary>
    /// Url is the last path passed to Get and the target of every Post. Html is the last full page.
    /// </summary>
    public string Url, Html;
    public HttpResponseMessage Response;

    /// <summary>
    /// Defaults to user 1 and segment 2, both picked on the login form before Sign in is pressed.
    /// </summary>
    public static Site SignedIn(string user = "1", string segment = "2")
    {
        var site = new Site();
        site.Get("Login.aspx");
        site.Post(new Dictionary<string, string> { { "ddlUser", user }, { "ddlSegment", segment }, { "btnSignIn", "Sign in" } });
        return site;
    }

    public string Get(string url)
    {
        Url = url;
        // Blocks on the request with .Result.
        return Read(Client.GetAsync(Root + url).Result);
    }

    string Read(HttpResponseMessage response)
    {
        Response = response;
        string body = response.Content.ReadAsStringAsync().Result;
        // Downloads carry Content-Disposition and callback answers start with 0|, so neither
        // replaces the page.
        if (response.Content.Headers.ContentDisposition == null && !body.StartsWith("0|")) Html = body;
        return body;
    }

    /// <summary>
    /// Both read the last response. FileName fails when that response has no Content-Disposition.
    /// </summary>
    public byte[] Bytes { get { return Response.Content.ReadAsByteArrayAsync().Result; } }
    public string FileName { get { return Response.Content.Headers.ContentDisposition.FileName.Trim('"'); } }

    /// <summary>The form's fields as the browser would post them: inputs, checked boxes, selected options.</summary>
    public Dictionary<string, string> Fields()
    {
        var fields = new Dictionary<string, string>();
        foreach (Match m in Regex.Matches(Html, "<input[^>]*>"))
        {
            // A missing type counts as text. Inputs without a name, and submit, file and button
            // inputs, are not posted.
            string name = Attr(m.Value, "name"), type = Attr(m.Value, "type") ?? "text";
            if (name == null || type == "submit" || type == "file" || type == "button") continue;
            // Unchecked boxes and radios are skipped. A checked box without a value posts on.
            if ((type == "checkbox" || type == "radio") && !m.Value.Contains("checked")) continue;
            // A later input with the same name overwrites an earlier one.
            fields[name] = Attr(m.Value, "value") ?? (type == "checkbox" ? "on" : "");
        }
        foreach (Match m in Regex.Matches(Html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
        {
            var options = Regex.Matches(m.Groups[2].Value, "<option[^>]*>").Cast<Match>().Select(o => o.Value).ToList();
            // A select posts its option marked selected, or its first option when none is marked.
            // A select with no options is skipped.
            var chosen = options.FirstOrDefault(o => o.Contains("selected")) ?? options.FirstOrDefault();
            if (chosen != null) fields[HttpUtility.HtmlDecode(m.Groups[1].Value)] = Attr(chosen, "value");
        }
        return fields;
    }

    static string Attr(string tag, string name)
    {
        // Only double-quoted values are found. The value is HTML-decoded, and a missing attribute
        // gives null.
        var m = Regex.Match(tag, "\\b" + name + "=\"([^\"]*)\"");
        return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
    }

    /// <summary>Posts the page's form with the given fields changed; a file field is (name, content).</summary>
    public string Post(Dictionary<string, string> changes, string fileField = null, string fileName = null, string fileContent = null)
    {
        var fields = Fields();
        // A null value removes the field from the post, and any other value adds or replaces it.
        foreach (var c in changes) if (c.Value == null) fields.Remove(c.Key); else fields[c.Key] = c.Value;
        HttpContent content;
        // Without a file the form is URL-encoded. With one it is multipart and the file content is
        // sent as UTF-8 bytes, with null content giving an empty file.
        if (fileField == null) content = new FormUrlEncodedContent(fields);
        else
        {
            var multipart = new MultipartFormDataContent();
            foreach (var f in fields) multipart.Add(new StringContent(f.Value), f.Key);
            multipart.Add(new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(fileContent ?? "")), fileField, fileName);
            content = multipart;
        }
        return Read(Client.PostAsync(Root + Url, content).Result);
    }

    /// <summary>An ASP.NET callback to the control; gives what its GetCallbackResult returned.</summary>
    public string Callback(string target, string argument, Dictionary<string, string> changes = null)
    {
        // The changes are copied and the two callback keys are added with Add, so passing either
        // key in changes throws.
        var all = new Dictionary<string, string>(changes ?? new Dictionary<string, string>()) { { "__CALLBACKID", target }, { "__CALLBACKPARAM", argument } };
        string body = Post(all);
        // The prefix up to the first | is cut off. With no |, IndexOf gives -1 and the whole body
        // comes back.
        return body.Substring(body.IndexOf('|') + 1);
    }

    /// <summary>A callback to a grid: its state from the page, then the command. The grid's new HTML replaces it in Html.</summary>
    public string GridCommand(string grid, string command)
    {
        // The grid's div holds its state in data-state. The callback argument is that state, a
        // newline, then the command.
        string state = Attr(Regex.Match(Html, "<div id=\"" + grid + "\"[^>]*>").Value, "data-state");
        string result = Callback(grid, state + "\n" + command);
        // The old grid, from its div to the first </table></div>, is replaced. $ is doubled so the
        // new markup is not read as group references.
        Html = Regex.Replace(Html, "<div id=\"" + grid + "\" class=\"dxgv\".*?</table></div>", result.Replace("$", "$$"), RegexOptions.Singleline);
        return result;
    }

    /// <summary>The text of the page, tags and scripts left out.</summary>
    public string Text
    {
        get
        {
            // Scripts are removed first so their code stays out of the text. Tags then become
            // spaces, entities are decoded, and whitespace runs shrink to one space.
            string noScripts = Regex.Replace(Html, "<script.*?</script>", " ", RegexOptions.Singleline);
            return Regex.Replace(HttpUtility.HtmlDecode(Regex.Replace(noScripts, "<[^>]*>", " ")), "\\s+", " ");
        }
    }

    /// <summary>The cells of the grid's data rows.</summary>
    public List<string[]> Rows(string gridId)
    {
        // Takes the grid from its id to the first closing table tag. Filter rows are skipped, the
        // first remaining row is dropped as the heading, and rows of fewer than two cells are left
        // out. Each cell loses its inner tags and is decoded and trimmed.
        string table = Regex.Match(Html, "id=\"" + gridId + "\".*?</table>", RegexOptions.Singleline).Value;
        return Regex.Matches(table, "<tr(?! class=\"dxgvFilterRow)[^>]*>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>().Skip(1)
            .Select(r => Regex.Matches(r.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>()
                .Select(c => HttpUtility.HtmlDecode(Regex.Replace(c.Groups[1].Value, "<[^>]*>", "")).Trim()).ToArray())
            .Where(r => r.Length > 1).ToList();
    }
}
