// Stands in for SharePoint's server object model, which can't be had here: only the members that the
// web part calls. A site's content is one XML file in the web application's App_Data folder:
// <site><web id="GUID"><list title="Pictures"><item id="1" Likes="4" /></list></web></site>,
// an item's column values being its attributes.
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Utilities { }
namespace Microsoft.SharePoint.WebControls { }
namespace Microsoft.SharePoint.WebPartPages { }
namespace Microsoft.SharePoint.Administration { }
namespace Microsoft.SharePoint.Administration.Health { }

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        readonly string path = Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "site.xml");
        readonly XDocument content;

        public SPSite(string requestUrl)
        {
            Url = requestUrl;
            content = XDocument.Load(path);
        }

        public string Url { get; private set; }

        internal SPWeb RootWeb { get { return new SPWeb(this, content.Root.Element("web")); } }

        public SPWeb OpenWeb(Guid gWebId)
        {
            return new SPWeb(this, content.Root.Elements("web").First(web => (Guid)web.Attribute("id") == gWebId));
        }

        internal void Save()
        {
            content.Save(path);
        }

        /// <summary>
        /// Dispose does nothing in this stub, while SharePoint's SPSite releases the unmanaged
        /// resources it holds.
        /// </summary>
        public void Dispose() { }
    }

    public class SPWeb
    {
        internal SPWeb(SPSite site, XElement web)
        {
            ID = (Guid)web.Attribute("id");
            CurrentUser = new SPUser(SPSecurity.elevated ? @"SHAREPOINT\system" : HttpContext.Current.User.Identity.Name);
            Lists = new SPListCollection(site, web);
        }

        public Guid ID { get; private set; }
        public bool AllowUnsafeUpdates { get; set; }
        public SPUser CurrentUser { get; private set; }
        public SPListCollection Lists { get; private set; }
    }

    public class SPUser
    {
        internal SPUser(string loginName)
        {
            LoginName = loginName;
        }

        public string LoginName { get; private set; }
    }

    public class SPListCollection
    {
        readonly SPSite site;
        readonly XElement web;

        internal SPListCollection(SPSite site, XElement web)
        {
            this.site = site;
            this.web = web;
        }

        public SPList this[string strListName]
        {
            get
            {
                XElement list = web.Elements("list").FirstOrDefault(l => (string)l.Attribute("title") == strListName);
                if (list == null)
                    throw new ArgumentException("List '" + strListName + "' does not exist at site with URL '" + site.Url + "'.");
                return new SPList(site, list);
            }
        }
    }

    public class SPList
    {
        readonly SPSite site;
        readonly XElement list;

        internal SPList(SPSite site, XElement list)
        {
            this.site = site;
            this.list = list;
        }

        public SPListItem GetItemById(int id)
        {
            XElement item = list.Elements("item").FirstOrDefault(i => (int)i.Attribute("id") == id);
            if (item == null)
                throw new ArgumentException("Item " + id + " does not exist.");
            return new SPListItem(site, item);
        }
    }

    public class SPListItem
    {
        readonly SPSite site;
        readonly XElement item;

        internal SPListItem(SPSite site, XElement item)
        {
            this.site = site;
            this.item = item;
        }

        // A column with no value has no attribute and reads as null.
        public object this[string fieldName]
        {
            // Every value comes back as a string here, whereas SharePoint returns a number
            // column's value as a double.
            get { return (string)item.Attribute(fieldName); }
            set { item.SetAttributeValue(fieldName, value); }
        }

        /// <summary>
        /// This stub ignores the argument and AllowUnsafeUpdates and rewrites the whole site file;
        /// SharePoint saves only the item and refuses the change on a GET request unless
        /// AllowUnsafeUpdates is set.
        /// </summary>
        public void SystemUpdate(bool bIncrementListItemVersion)
        {
            site.Save();
        }
    }

    public class SPContext
    {
        // The current request's site, opened at the request's URL, and its root web.
        public static SPContext Current
        {
            get
            {
                HttpRequest request = HttpContext.Current.Request;
                SPSite site = new SPSite(request.Url.GetLeftPart(UriPartial.Authority) + request.ApplicationPath);
                return new SPContext { Site = site, Web = site.RootWeb };
            }
        }

        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
    }

    public static class SPSecurity
    {
        [ThreadStatic]
        internal static bool elevated;

        public delegate void CodeToRunElevated();

        // Runs the code as the system account: a web opened inside it answers CurrentUser so.
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            elevated = true;
            try
            {
                secureCode();
            }
            finally
            {
                elevated = false;
            }
        }
    }
}
