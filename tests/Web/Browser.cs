using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using Xunit;

namespace Selsano.Web.Tests
{
    /// <summary>
    /// A browser without script for the web site that the test command serves: it keeps the session cookie,
    /// follows redirects and posts a page's form back with the fields the page holds (__VIEWSTATE,
    /// __EVENTVALIDATION, inputs, selections), as the page's own script would.
    /// </summary>
    public class Browser : IDisposable
    {
        public static readonly string Site = Environment.GetEnvironmentVariable("SELSANO_WEB_URL") ?? "http://localhost/soltalor/";

        private readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Site) };

        public string Html { get; private set; }

        public HttpStatusCode Status { get; private set; }

        /// <summary>
        /// The address of the page shown, after any redirect.
        /// </summary>
        public Uri Url { get; private set; }

        public string Page
        {
            get { return Url.Segments.Last(); }
        }

        public Browser Open(string page)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, page));
        }

        public Browser LogIn(string user, string password)
        {
            return Open("index.aspx").Submit("btnLogin", ("txtUser", user), ("txtPwd", password));
        }

        /// <summary>
        /// Posts the form back after clicking the control whose id is clicked (a button, an image button or a link
        /// button), with the given fields set by control id: a string, a bool for a check box, or an Upload.
        /// </summary>
        public Browser Submit(string clicked, params (string id, object value)[] fields)
        {
            var form = FormFields();
            var files = new Dictionary<string, Upload>();
            foreach (var (id, value) in fields)
            {
                string name = NameOf(id);
                form.Remove(name);
                if (value is Upload upload)
                {
                    files[name] = upload;
                }
                else if (!(value is bool) || (bool)value)
                {
                    form[name] = value is bool ? "on" : (string)value;
                }
            }
            if (clicked != null)
            {
                string name = NameOf(clicked);
                string type = Attribute(Tags("input").FirstOrDefault(t => Attribute(t, "name") == name), "type");
                if (type == "image")
                {
                    form[name + ".x"] = "1";
                    form[name + ".y"] = "1";
                }
                else if (type == "submit")
                {
                    form[name] = Attribute(Tags("input").First(t => Attribute(t, "name") == name), "value");
                }
                else
                {
                    form["__EVENTTARGET"] = name;
                }
            }
            var body = new MultipartFormDataContent();
            foreach (var field in form)
            {
                body.Add(Part(new StringContent(field.Value), field.Key, null));
            }
            foreach (var file in files)
            {
                body.Add(Part(new ByteArrayContent(file.Value.Content), file.Key, file.Value.FileName));
            }
            string action = WebUtility.HtmlDecode(Attribute(Tags("form").First(), "action"));
            return Send(new HttpRequestMessage(HttpMethod.Post, new Uri(Url, action)) { Content = body });
        }

        /// <summary>
        /// The form name of the control with the given id; a page inside the master page or a grid row prefixes
        /// it. With rowText, the control in the table row that holds that text.
        /// </summary>
        public string NameOf(string id, string rowText = null)
        {
            string html = Html;
            if (rowText != null)
            {
                html = Regex.Matches(Html, "<tr.*?</tr>", RegexOptions.Singleline).Cast<Match>().First(m => m.Value.Contains(rowText)).Value;
            }
            var names = Regex.Matches(html, "name=\"([^\"]+)\"|__doPostBack\\(&#39;([^&]+)&#39;|__doPostBack\\('([^']+)'").Cast<Match>()
                .Select(m => m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value);
            return names.First(n => n == id || n.EndsWith("$" + id));
        }

        /// <summary>
        /// The text of the element with the given id (its client id ends with it), without tags.
        /// </summary>
        public string Text(string id)
        {
            Match m = Regex.Match(Html, "<(\\w+)[^>]*id=\"(?:\\w+_)*" + id + "\"[^>]*>(.*?)</\\1>", RegexOptions.Singleline);
            return m.Success ? WebUtility.HtmlDecode(Regex.Replace(m.Groups[2].Value, "<[^>]+>", "")).Trim() : null;
        }

        /// <summary>
        /// The value the form would post for the control with the given id.
        /// </summary>
        public string Value(string id)
        {
            string value;
            return FormFields().TryGetValue(NameOf(id), out value) ? value : null;
        }

        private Dictionary<string, string> FormFields()
        {
            var form = new Dictionary<string, string>();
            foreach (string input in Tags("input"))
            {
                string name = Attribute(input, "name");
                string type = Attribute(input, "type") ?? "text";
                bool posted = type == "checkbox" || type == "radio" ? input.Contains("checked") : type != "submit" && type != "image" && type != "file" && type != "button";
                if (name != null && posted)
                {
                    form[name] = WebUtility.HtmlDecode(Attribute(input, "value") ?? (type == "checkbox" || type == "radio" ? "on" : ""));
                }
            }
            foreach (Match select in Regex.Matches(Html, "<select[^>]*name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                var options = Regex.Matches(select.Groups[2].Value, "<option([^>]*)>").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                string chosen = options.FirstOrDefault(o => o.Contains("selected")) ?? options.FirstOrDefault();
                if (chosen != null)
                {
                    form[select.Groups[1].Value] = WebUtility.HtmlDecode(Attribute(chosen, "value"));
                }
            }
            foreach (Match area in Regex.Matches(Html, "<textarea[^>]*name=\"([^\"]+)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            {
                form[area.Groups[1].Value] = WebUtility.HtmlDecode(area.Groups[2].Value.TrimStart('\r', '\n'));
            }
            return form;
        }

        private IEnumerable<string> Tags(string tag)
        {
            return Regex.Matches(Html, "<" + tag + "\\b[^>]*>").Cast<Match>().Select(m => m.Value);
        }

        private static string Attribute(string tag, string attribute)
        {
            Match m = Regex.Match(tag ?? "", "\\s" + attribute + "=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : null;
        }

        private static HttpContent Part(HttpContent content, string name, string fileName)
        {
            content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"" + name + "\"" };
            if (fileName != null)
            {
                content.Headers.ContentDisposition.FileName = "\"" + fileName + "\"";
                content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            }
            return content;
        }

        private Browser Send(HttpRequestMessage request)
        {
            using (HttpResponseMessage response = client.SendAsync(request).Result)
            {
                Status = response.StatusCode;
                Url = response.RequestMessage.RequestUri;
                Html = response.Content.ReadAsStringAsync().Result;
            }
            return this;
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }

    public class Upload
    {
        public string FileName;

        public byte[] Content;

        public Upload(string fileName, byte[] content)
        {
            FileName = fileName;
            Content = content;
        }
    }

    /// <summary>
    /// The served site's web root (SELSANO_WEB_ROOT of the test command, else the checkout's web/), and the data
    /// service that the site and the tests share.
    /// </summary>
    public static class WebSite
    {
        public const string AdminPassword = "Admin4321";

        public static string Root
        {
            get { return Environment.GetEnvironmentVariable("SELSANO_WEB_ROOT") ?? Selsano.Tests.Tool.CheckoutPath("web"); }
        }

        public static string PathOf(string relative)
        {
            return Path.Combine(Root, relative);
        }

        /// <summary>
        /// Sets the admin's password in the served login.xml with the evdano tool, as the README says.
        /// </summary>
        public static void SetAdminPassword(string password)
        {
            Assert.Contains("Password changed succesfuly.", Selsano.Tests.Tool.Run("evdano.exe", password, PathOf("App_Data"), "\n"));
        }

    }
}
