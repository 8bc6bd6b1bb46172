using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ConnectionSetupBL
{
    /// <summary>The router the user chose and the login to its pages.</summary>
    public class RouterInfo
    {
        public string RouterManName { get; set; }
        public string RouterModel { get; set; }
        public string RouterURL { get; set; }
        public string RouterUsername { get; set; }
        public string RouterPassword { get; set; }
        /// <summary>The name the router's page gives itself, read when the login succeeds.</summary>
        public string RouterName { get; set; }
    }

    /// <summary>
    /// The routers the wizard knows (RouterList.xml beside this assembly: manufacturers, their
    /// models and each model's default login) and the access to the chosen router's pages.
    /// </summary>
    public class Router
    {
        public static RouterInfo myRouterInfo = new RouterInfo();

        private static XElement RouterList()
        {
            return XElement.Load(Path.Combine(Path.GetDirectoryName(typeof(Router).Assembly.Location), "RouterList.xml"));
        }

        public static List<string> GetRouterMan()
        {
            return RouterList().Elements("Manufacturer").Select(m => (string)m.Attribute("Name")).ToList();
        }

        /// <summary>The manufacturer the list marks as default, or "".</summary>
        public static string GetDefaultRouterManufacturer()
        {
            XElement manufacturer = RouterList().Elements("Manufacturer").FirstOrDefault(m => (bool?)m.Attribute("Default") == true);
            return manufacturer != null ? (string)manufacturer.Attribute("Name") : string.Empty;
        }

        public static List<string> GetRouterModel(string manufacturer)
        {
            return Models(manufacturer).Select(m => (string)m.Attribute("Name")).ToList();
        }

        private static IEnumerable<XElement> Models(string manufacturer)
        {
            return RouterList().Elements("Manufacturer").Where(m => (string)m.Attribute("Name") == manufacturer).Elements("Model");
        }

        /// <summary>Fills the login fields the user has left empty with the chosen model's defaults.</summary>
        public static void ApplyModelDefaults()
        {
            XElement model = Models(myRouterInfo.RouterManName).FirstOrDefault(m => (string)m.Attribute("Name") == myRouterInfo.RouterModel);
            if (model != null)
            {
                myRouterInfo.RouterURL = string.IsNullOrEmpty(myRouterInfo.RouterURL) ? (string)model.Attribute("URL") : myRouterInfo.RouterURL;
                myRouterInfo.RouterUsername = string.IsNullOrEmpty(myRouterInfo.RouterUsername) ? (string)model.Attribute("Username") : myRouterInfo.RouterUsername;
                myRouterInfo.RouterPassword = string.IsNullOrEmpty(myRouterInfo.RouterPassword) ? (string)model.Attribute("Password") : myRouterInfo.RouterPassword;
            }
        }

        /// <summary>The router answers at its address (with any HTTP status, a login request too).</summary>
        public static bool IsReachable()
        {
            try
            {
                using (Request(null).GetResponse())
                {
                    return true;
                }
            }
            catch (WebException e)
            {
                return e.Response != null;
            }
            catch (Exception e) when (e is UriFormatException || e is ArgumentException || e is NotSupportedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Logs in to the router's page with the user name and password; 0 when it let us in
        /// (its page's title becomes RouterName), 5 (access denied) when it refused the login,
        /// 1 when it cannot be reached. The window is the one the router's pages would show in.
        /// </summary>
        public uint RetrieveRouterInfo(IntPtr hwnd)
        {
            try
            {
                using (WebResponse response = Request(new NetworkCredential(myRouterInfo.RouterUsername, myRouterInfo.RouterPassword)).GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    Match title = Regex.Match(reader.ReadToEnd(), "<title>([^<]*)</title>", RegexOptions.IgnoreCase);
                    myRouterInfo.RouterName = title.Success ? title.Groups[1].Value.Trim() : myRouterInfo.RouterModel;
                    return 0;
                }
            }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                return response != null && response.StatusCode == HttpStatusCode.Unauthorized ? 5u : 1u;
            }
            catch (Exception e) when (e is UriFormatException || e is ArgumentException || e is NotSupportedException)
            {
                return 1;
            }
        }

        private static HttpWebRequest Request(NetworkCredential credential)
        {
            string url = myRouterInfo.RouterURL ?? string.Empty;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url.Contains("://") ? url : "http://" + url);
            request.Timeout = 5000;
            request.Credentials = credential;
            return request;
        }
    }
}
