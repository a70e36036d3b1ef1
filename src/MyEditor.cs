using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Web.Instrumentation;

namespace AECarouselWebpart
{
	/// <summary>
	/// Editor panel that only displays product and licence text; it edits no web part properties.
	/// </summary>
	public class MyEditor: EditorPart
    {
        //add some documentation to the editor window
        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("ALTEVEL Image Carousel Web Part<br>&copy; 2019 <a href='http://www.vendor.example/sharepoint' title='Vendor Sharepoint Homepage'>VENDOR SOLUTIONS LTD</a>");
            writer.Write("<br><span style='color:gray'>Version 2.0.17</span>");
            writer.Write("&nbsp;&nbsp;<a href='http://www.vendor.example/apps/page.asp?Q=5796' target=_blank>(Details..)</a>");
            // Licence line is added only when the shared static licenseInfo is non-empty.
            if (AECarousel.licenseInfo!="") {writer.Write("<br/><font color=green>" + AECarousel.licenseInfo + "</font>");};
        }

        //not sure if this is required for this webpart but they are required
        //to be overridden as seen in this tutorial http://msdn2.microsoft.com/en-us/library/ms438755(office.11).aspx
        public override void SyncChanges () {} 
 
        //this is called when the Ok or Apply button is clicked
        public override bool ApplyChanges() 
        {
            // Returning true reports success to the web part framework, although nothing is
            // applied.
            return true; 
        }
 
		public MyEditor()
		{
		}
	}
}
