/*
 * Implements a SharePoint web part whose settings are personalizable properties edited through a
 * custom editor part. It can also take a field value from a connected provider web part.
 * CreateChildControls runs first: it can switch the part off, record a like on a list item when
 * both the query string and the Options string ask for it, and register a script include.
 * OnPreRender then stores the date the part was first shown, unless an AEIC application setting is
 * present, and asks for personalization to be saved. RenderContents writes only the collected
 * error text and, when Options contains debug=1, the debug trace. The isDisabled flag set in
 * CreateChildControls makes OnPreRender return at once.
 */
#region using
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel;
using System.Security.Permissions;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Security.Principal;
using System.Net.Mail;
using System.Configuration;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Health;

using System.Security.Cryptography;
using System.Web.Security;
#endregion

namespace AECarouselWebpart
{
    public partial class AECarousel : System.Web.UI.WebControls.WebParts.WebPart
    {
        // Custom Properties
        protected bool _LinkTarget = false;
        /// <summary>
        /// Backing fields for the boolean properties below; each starts false until personalization
        /// loads a stored value.
        /// </summary>
        protected bool _ShowOnlyApprovedItems = false;
        protected bool _ShowDescription = false;
        protected bool _UsePreviews = false;
        protected bool _CenterImage = false;
        protected bool _Shuffle = false;
        protected bool _ShowDownloadLink = false;
        protected bool _ClosePopupOnClick = false;
        /// <summary>
        /// This field has no initializer, so it starts at the enum's zero value until a caption
        /// position is chosen.
        /// </summary>
        protected captionlayouts _CaptionLayout;
        /// <summary>
        /// DateTime.MinValue means no install date has been stored yet; OnPreRender swaps it for
        /// the current time on the first render and then asks for it to be saved.
        /// </summary>
        protected DateTime _InstallDate = DateTime.MinValue;

        #region user defined variables

        string[] locales;
        int SPVersion;
        /// <summary>
        /// Set by CreateChildControls from the AEdisabled query string or the title suffix;
        /// OnPreRender checks it and returns early when it is true.
        /// </summary>
        bool isDisabled = false;
        bool jQuery = false;
        /// <summary>
        /// Becomes true only when ReceiveField gets a value that is neither null nor DBNull from a
        /// connected provider.
        /// </summary>
        bool isConnected = false;
        /// <summary>
        /// Stays null unless ASP.NET connects a provider through SetConnectionInterface.
        /// </summary>
        IWebPartField myProvider = null;

        #endregion user defined variables

        #region Editable WebPart Props

        /// <summary>
        /// Each property in this region is Personalizable, so ASP.NET stores its value through web
        /// part personalization, and WebBrowsable(true) shows it in the tool pane; the getters and
        /// setters pass straight through to backing fields without validation.
        /// </summary>
        [WebDescription("Enter the name of the site")]
        [Personalizable]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        [WebDisplayName("Site Name")]
        public string SiteName
        {
            get
            {
                return _SiteName;
            }
            set
            {
                _SiteName = value;
            }
        }

        [WebDescription("Enter the name of the list")]
        [WebDisplayName("List Name")]
        [Personalizable]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        public string ListName
        {
            get
            {
                return _ListName;
            }
            set
            {
                _ListName = value;
            }
        }

        [WebDescription("Enter the name of the List View (optional)")]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        [Personalizable]
        [WebDisplayName("View Name")]
        public string ViewName
        {
            get
            {
                return _ViewName;
            }
            set
            {
                _ViewName = value;
            }
        }

        [WebDescription("Enter the picture thumbnail width in pixels")]
        [WebDisplayName("Thumbnail width (px)")]
        [Personalizable]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        public int ThumbnailWidth
        {
            get
            {
                return _ThumbnailWidth;
            }
            set
            {
                _ThumbnailWidth = value;
            }
        }

        [WebDescription("Enter the picture thumbnail height in pixels")]
        [WebDisplayName("Thumbnail height (px)")]
        [Personalizable]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        public int ThumbnailHeight
        {
            get
            {
                return _ThumbnailHeight;
            }
            set
            {
                _ThumbnailHeight = value;
            }
        }

        [WebDescription("Enter the optional text to be displayed for the link to the picture's Details page")]
        [WebDisplayName("Detail Link Text")]
        [Personalizable]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        public string DetailLink
        {
            get
            {
                return _DetailLink;
            }
            set
            {
                _DetailLink = value;
            }
        }

        [WebDescription("Open underlying image links in new window")]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        [Personalizable]
        [WebDisplayName("Open Links in new window")]
        public bool LinkTarget
        {
            get
            {
                return _LinkTarget;
            }
            set
            {
                _LinkTarget = value;
            }
        }

        [WebDescription("Carousel CSS style")]
        [WebDisplayName("Carousel Style")]
        [Personalizable]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        public string PictStyle
        {
            get
            {
                return _PictStyle;
            }
            set
            {
                _PictStyle = value;
            }
        }

        [WebDescription("Caption CSS style")]
        [Personalizable]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        [WebDisplayName("Caption Style")]
        public string CaptStyle
        {
            get
            {
                return _CaptStyle;
            }
            set
            {
                _CaptStyle = value;
            }
        }

        [WebDisplayName("Show only approved items")]
        [WebDescription("display/or suppress images that have not yet been approved")]
        [Personalizable]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        public bool ShowOnlyApprovedItems
        {
            get
            {
                return _ShowOnlyApprovedItems;
            }
            set
            {
                _ShowOnlyApprovedItems = value;
            }
        }

        [WebDisplayName("Show Thumbnail Title")]
        [Personalizable]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        [WebDescription("display image title below each thumbnail")]
        public bool ShowTitle
        {
            get
            {
                return _ShowTitle;
            }
            set
            {
                _ShowTitle = value;
            }
        }

        [WebDisplayName("Show Thumbnail Description")]
        [Personalizable]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        [WebDescription("display image description below each thumbnail")]
        public bool ShowDescription
        {
            get
            {
                return _ShowDescription;
            }
            set
            {
                _ShowDescription = value;
            }
        }

        [WebDisplayName("Show Navigation Buttons")]
        [Personalizable]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        [WebDescription("display or hide the 'Previous' and 'Next' buttons")]
        public bool ShowButtons
        {
            get
            {
                return _ShowButtons;
            }
            set
            {
                _ShowButtons = value;
            }
        }

        /// <summary>
        /// The setter stores any integer, including zero or negative values, because it does no
        /// range check.
        /// </summary>
        [WebDisplayName("Max. nbr. of words displayed")]
        [WebDescription("Limit the number of words displayed")]
        [Personalizable]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        public int More
        {
            get
            {
                return _More;
            }
            set
            {
                _More = value;
            }
        }

        [WebDisplayName("Show Picture Number")]
        [Personalizable]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        [WebDescription("display picture number (Image x of n) below each thumbnail")]
        public bool ShowPictureNumber
        {
            get
            {
                return _ShowPictureNumber;
            }
            set
            {
                _ShowPictureNumber = value;
            }
        }

        [WebDisplayName("Use Preview Images")]
        [WebDescription("Use Preview images to reduce memory usage")]
        [Personalizable]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        public bool UsePreviews
        {
            get
            {
                return _UsePreviews;
            }
            set
            {
                _UsePreviews = value;
            }
        }

        [WebDisplayName("Center Carousel")]
        [WebDescription("Horizontally center the carousel in the available space")]
        [Personalizable]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        public bool CenterImage
        {
            get
            {
                return _CenterImage;
            }
            set
            {
                _CenterImage = value;
            }
        }

        [WebDisplayName("Random Sequence")]
        [WebDescription("Show slides in random sequence")]
        [Personalizable]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        public bool Shuffle
        {
            get
            {
                return _Shuffle;
            }
            set
            {
                _Shuffle = value;
            }
        }

        [WebDescription("enable or disable the picture lightbox preview feature")]
        [Personalizable]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        [WebDisplayName("Enable Picture Lightbox")]
        public bool ShowLightbox
        {
            get
            {
                return _ShowLightbox;
            }
            set
            {
                _ShowLightbox = value;
            }
        }

        [WebDescription("display download link in image popup window")]
        [Personalizable]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        [WebDisplayName("Show Download Link")]
        public bool ShowDownloadLink
        {
            get
            {
                return _ShowDownloadLink;
            }
            set
            {
                _ShowDownloadLink = value;
            }
        }

        [WebDescription("close popup picture when clicking on dark background")]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        [Personalizable]
        [WebDisplayName("Close Popup on Click")]
        public bool ClosePopupOnClick
        {
            get
            {
                return _ClosePopupOnClick;
            }
            set
            {
                _ClosePopupOnClick = value;
            }
        }

        /// <summary>
        /// Like the other int properties, the setter takes any value as given and does not check
        /// it.
        /// </summary>
        [WebDescription("Slideshow frame transition in milliseconds. Enter '0' to suppress the slideshow")]
        [Personalizable]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        [WebDisplayName("Slideshow speed (ms)")]
        public int Speed
        {
            get
            {
                return _Speed;
            }
            set
            {
                _Speed = value;
            }
        }

        [WebDescription("Choose a transition effect")]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        [Personalizable]
        [WebDisplayName("Carousel Transition Effect")]
        public Transitions TransitionEffect
        {
            get
            {
                return _TransitionEffect;
            }
            set
            {
                _TransitionEffect = value;
            }
        }

        [WebDescription("choose the layout of the image caption area with respect to the image")]
        [Personalizable]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        [WebDisplayName("Caption Position")]
        public captionlayouts CaptionLayout
        {
            get
            {
                return _CaptionLayout;
            }
            set
            {
                _CaptionLayout = value;
            }
        }

        [WebDescription("Enter additional web part options as needed")]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        [Personalizable]
        [WebDisplayName("Options")]
        public string Options
        {
            get
            {
                return _Options;
            }
            set
            {
                _Options = value;
            }
        }

        [WebDisplayName("License Key")]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        [WebDescription("Enter your Product License Key")]
        [Personalizable]
        public string LicenseKey
        {
            get
            {
                return _LicenseKey;
            }
            set
            {
                _LicenseKey = value;
            }
        }

        /// <summary>
        /// WebBrowsable(false) keeps this out of the tool pane, while Personalizable still lets
        /// OnPreRender save the value it sets.
        /// </summary>
        [WebDisplayName("Install Date")]
        [System.Web.UI.WebControls.WebParts.WebBrowsable(false)]
        [Personalizable]
        public DateTime InstallDate
        {
            get
            {
                return _InstallDate;
            }
            set
            {
                _InstallDate = value;
            }
        }
        #endregion Editable WebPart Props

        /// <summary>
        /// override CreateEditorParts to make this Web Part Properties tool pane designer compatible
        /// </summary>
        public override EditorPartCollection CreateEditorParts()
        {
            // The returned collection holds only the MyEditor instance, because no editor parts
            // from the base WebPart are added to this list.
            ArrayList editors = new ArrayList();
            //create an instance of the custom editor part
            // called MyEditor

            MyEditor editor = new MyEditor();
            //assign it an ID that is a combination of the web part's
            //ID and the word editorPart
            editor.ID = this.ID + "_editorPart";
            //add this editor part to the list of editor parts
            editors.Add(editor);

            //return the list of editor parts to ASP.NET
            return new EditorPartCollection(editors);

        }

        /// <summary>
        /// Marks this method as a consumer connection point named Field; ASP.NET calls it with the
        /// provider when a web part that supplies IWebPartField is connected.
        /// </summary>
        [ConnectionConsumer("Field")]
        public void SetConnectionInterface(IWebPartField provider)
        {
            //Initialize the global variable for the provider
            myProvider = provider;
            // Trace entries are HTML fragments added to debugLog, and RenderContents writes them
            // only when Options contains debug=1.
            debugLog += "<li>SetConsumerFieldConnection";

            //Call the interface provided by the provider and 
            //send the method the address of your method in this consumer web part. 

            provider.GetFieldValue(new FieldCallback(ReceiveField));
        }

        /// <summary>
        /// The provider calls this through the FieldCallback registered in SetConnectionInterface.
        /// </summary>
        private void ReceiveField(object objField)
        {
            debugLog += "<br>ReceiveField";

            //Check the value returned, if it is not null, update the value of 
            //the textbox on this web part. DBNull = No common fields exist.

            if (objField != null && !(objField is System.DBNull))
            {
                // The explicit cast throws InvalidCastException if the provider sends a value that
                // is not a string, such as a number.
                myConnField = (string)objField;
                debugLog += ": Value=" + myConnField + "<br>";
                // Once set, this flag stays true for the rest of the request because this class
                // never resets it.
                isConnected = true;
            }
        }

        protected override void CreateChildControls()
        {
            // DISABLE WEBPART for testing purpose
            isDisabled = (Page.Request.QueryString["AEdisabled"] == "1" || Title.EndsWith("/disabled"));
            // A title such as 'Photos/disabled' or the query string AEdisabled=1 ends the method
            // here, so the like update, script registration and CssClass assignment are all
            // skipped.
            if (isDisabled) return;

            // AElike=<item ID> adds a like to that picture in the column that Options names as likeit=<column>.
            int likeID;
            // Options is a semicolon-separated list of key=value entries; for example
            // 'likeit=Likes;debug=1' sets likeItColumn to 'Likes'. If several likeit entries are
            // present, the last one wins.
            string likeItColumn = null;
            if (_Options != null)
                foreach (string option in _Options.Split(';'))
                    if (option.StartsWith("likeit=")) likeItColumn = option.Substring("likeit=".Length);
            // TryParse fails on a missing or non-numeric AElike value, so no update runs; for
            // example AElike=12 sets likeID to 12 and applies the like to item 12.
            if (likeItColumn != null && int.TryParse(Page.Request.QueryString["AElike"], out likeID))
            {
                // The update object receives plain values from the current request: the list name,
                // column, item ID, site URL and web ID, plus this web part as Owner.
                LikeUpdate likeUpdate = new LikeUpdate();
                likeUpdate.ListContext = new ListContext();
                likeUpdate.ListContext.listName = ListName;
                likeUpdate.LikeContext = new LikeContext();
                likeUpdate.LikeContext.likeItColumn = likeItColumn;
                // Tracing follows the same debug=1 test that RenderContents uses; because this is
                // a substring match, 'debug=10' also turns it on.
                likeUpdate.LikeContext.trace = _Options.Contains("debug=1");
                likeUpdate.LikeContext.Owner = this;
                likeUpdate.itemID = likeID;
                likeUpdate.siteUrl = SPContext.Current.Site.Url;
                likeUpdate.webId = SPContext.Current.Web.ID;
                try
                {
                    // RunWithElevatedPrivileges runs IncrementLikes under the application pool
                    // identity rather than the current user; any exception that reaches this point
                    // is caught below.
                    SPSecurity.RunWithElevatedPrivileges(likeUpdate.IncrementLikes);
                }
                catch (Exception exp)
                {
                    // A failed like does not stop the page; the message waits in errorLog until
                    // RenderContents writes it.
                    errorLog += "Like:" + exp.Message;
                }
            }

            // A substring match on jquery=1 turns on loading the script.
            if (_Options != null && _Options.Contains("jquery=1"))
            {
                String csname1 = "https://code.jquery.com/jquery-latest.min.js";
                // The URL also serves as the registration key with this type, so several instances
                // of this part on one page register the script only once.
                if (!Page.ClientScript.IsClientScriptBlockRegistered(csname1))
                {
                    // if false -> jQuery already loaded
                    String cstext1 = string.Format("<script language='javascript' src='{0}'></script>", csname1);
                    Page.ClientScript.RegisterClientScriptBlock(GetType(), csname1, cstext1);
                }
            }

            // The part only reaches this assignment when it is enabled, because the early return
            // above skips it.
            CssClass = "AEIC AEWebpart";
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Uses the disabled state decided in CreateChildControls, so a disabled part never
            // records an install date.
            if (isDisabled) return;

            // Any non-empty AEIC application setting stops the install-date recording below.
            string hostname = System.Configuration.ConfigurationSettings.AppSettings["AEIC"];

            // Runs only while no install date has been loaded from personalization; once a date
            // has been saved, later requests skip this block.
            if (InstallDate == DateTime.MinValue && string.IsNullOrEmpty(hostname))
            {
                try
                {
                    bool bLogged = false;

                    WebPartManager m = WebPartManager.GetCurrentWebPartManager(Page);
                    // Personalization is marked dirty only when a WebPartManager exists; without
                    // one, the new InstallDate lasts only for this request.
                    bLogged = (m != null);

                    // The date is set before the dirty flag so that the value the manager saves
                    // includes it.
                    InstallDate = DateTime.Now;

                    if (bLogged)
                    {
                        // SetPersonalizationDirty asks the manager to save this part's
                        // personalizable properties, which stores InstallDate so the MinValue test
                        // fails on later requests.
                        SetPersonalizationDirty();
                    }
                }
                catch (Exception exp)
                {
                    // Exceptions from this step are recorded in errorLog, and the page goes on to
                    // render.
                    errorLog += "Web Part Manager:" + exp.Message;
                }
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            // errorLog collects messages from the like update and the install-date step, and is
            // written as HTML.
            if (errorLog != "") writer.Write(errorLog);
            // The entries in debugLog begin with li or br tags, so wrapping them in ul turns the
            // trace into a list.
            if (_Options != null && _Options.Contains("debug=1")) writer.Write("<ul>" + debugLog + "</ul>");
        }
    }
}
