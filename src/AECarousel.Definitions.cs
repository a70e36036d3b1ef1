/*
 * Holds the carousel web part's default settings, its transition and caption-layout choices and
 * the HTML log strings it builds, plus nested classes that add one like to a list item. A
 * LikeUpdate is filled with a ListContext, a LikeContext, the item ID, the site URL and the web ID
 * before IncrementLikes is called. IncrementLikes opens that web, reads the item's like column,
 * adds one and writes it back, and logs to the owning part when tracing is on.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Xml.Serialization;
using System.Web.Script.Serialization;
using System.Web.Services;

namespace AECarouselWebpart
{
	public partial class AECarousel : System.Web.UI.WebControls.WebParts.WebPart
	{
		//this is the constructor
		public AECarousel()
		{ 
		}

        //------------------------------------------------------------------------------------
        // Global definitions
        //------------------------------------------------------------------------------------

        static int CarouselInstanceCounter = 0;

        /// <summary>
        /// Static, so one value is shared by every carousel in the application domain; the editor
        /// part shows it in green under its version line whenever it is not empty.
        /// </summary>
        public static string licenseInfo = "";
   
        protected string _SiteName = "";
        protected string _ListName = "";
        protected string _ViewName = "";
        protected int _ThumbnailWidth = 200;
        protected int _ThumbnailHeight = 200;
        protected string _DetailLink = "view Details..";
        protected string _PictStyle = "background-color:black";
        protected string _CaptStyle = "font:8pt verdana;color:black;background-color:silver;padding:3px;vertical-align:top";
        protected bool _ShowTitle = true;
        protected bool _ShowButtons = true;
        protected int _More = 30;
        protected bool _ShowPictureNumber = true;
        protected bool _ShowLightbox = true;
        protected int _Speed = 4000;
        public enum Transitions { none, BoxIn, BoxOut, CircleIn, CircleOut, WipeUp, WipeDown, WipeRight, WipeLeft, VerticalBlinds, HorizontalBlinds, CheckerboardAcross, CheckerboardDown, RandomDissolve, SplitVertical, SplitVerticalOut, SplitHorizontalIn, SplitHorizontalOut, StripsLeftDown, StripsLeftUp, StripsRightDown, StripsRightUp, RandomBarsHorizontal, RandomBarsVertical, RandomTransition, Blend };
        protected Transitions _TransitionEffect = Transitions.WipeLeft;
        public enum captionlayouts { bottom, left, right, none };
        protected string _Options = "";
        protected string _LicenseKey = "";
        private string errorLog = "";
        /// <summary>
        /// IncrementLikes appends "&lt;li&gt;" entries here on the LikeContext's Owner, not on the
        /// instance running the update.
        /// </summary>
        private string debugLog = "";
        private string cssStyle = "";
        private string myConnField = "";

        //------------------------------------------------------------------------------------
        // Other definitions
        //------------------------------------------------------------------------------------

        private sealed class LikeContext
        {
            /// <summary>
            /// When true, IncrementLikes records the current user's login and the raw column value,
            /// so Owner must then be set.
            /// </summary>
            public bool trace;
            public string likeItColumn;
            public AECarousel Owner;
        }

        private sealed class ListContext
        {
            public string listName;
        }

        private sealed class LikeUpdate
        {
            public ListContext ListContext;
            public LikeContext LikeContext;
            public int itemID;
            public string siteUrl;
            public System.Guid webId;

            /// <summary>
            /// Static, so every LikeUpdate in the application domain waits on this one lock, not
            /// just those of one carousel.
            /// </summary>
            static readonly object likeLock = new object();

            public void IncrementLikes()
            {
                lock (likeLock)
                using (SPSite site = new SPSite(siteUrl))
                {
                    SPWeb web = site.OpenWeb(webId);
                    web.AllowUnsafeUpdates = true;
                    if (LikeContext.trace)
                        LikeContext.Owner.debugLog += "<li>User=" + web.CurrentUser.LoginName;
                    SPListItem item = web.Lists[ListContext.listName].GetItemById(itemID);
                    int likes = 0;
                    // An empty field counts as zero, so the first like stores 1.
                    if (item[LikeContext.likeItColumn] != null)
                    {
                        string value = item[LikeContext.likeItColumn].ToString();
                        if (LikeContext.trace)
                            LikeContext.Owner.debugLog += "<li>Likes=" + value;
                        // A stored "7" parses to 7 and is written back as 8; text that is not a
                        // whole number throws here, before anything is saved.
                        likes = int.Parse(value);
                    }
                    // likeLock keeps read, increment and write together, so two likes at once on
                    // this server both count.
                    likes++;
                    item[LikeContext.likeItColumn] = likes;
                    // SystemUpdate(false) saves the count without changing Modified or Modified By
                    // and without adding a version, so a like does not show as an edit.
                    item.SystemUpdate(false);
                }
            }
        }
	}
}
