<%@ Page Language="C#" EnableViewState="false" %>
<%@ Import Namespace="System.ComponentModel" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="System.Reflection" %>
<%@ Import Namespace="System.Web.UI.WebControls.WebParts" %>
<%@ Import Namespace="AECarouselWebpart" %>
<script runat="server">
    // Stands in for the SharePoint page that hosts the web part. Mono can neither render a WebPart nor run
    // its OnPreRender, so the parts stay out of the control tree and the page writes what they set.

    // The page's filter web part, provider of the carousel's "Field" connection.
    class Filter : IWebPartField
    {
        public string Value;
        public PropertyDescriptor Schema { get { return null; } }
        public void GetFieldValue(FieldCallback callback) { callback(Value); }
    }

    void Page_Load(object sender, EventArgs e)
    {
        // The parts' stored settings, as SharePoint's saved personalization gives them.
        AECarousel carousel = new AECarousel { ID = "carousel", ListName = "Pictures", Options = "jquery=1;likeit=Likes" };
        AECarousel[] parts = { carousel, new AECarousel { ID = "second", Options = "jquery=1" }, new AECarousel { ID = "archive", Title = "Archive/disabled" } };
        HtmlTextWriter writer = new HtmlTextWriter(new StringWriter());
        foreach (AECarousel part in parts)
        {
            part.Page = this;
            part.FindControl("AECarousel"); // creates its child controls, as the page lifecycle does
        }
        carousel.SetConnectionInterface(new Filter { Value = Request.QueryString["filter"] });
        foreach (AECarousel part in parts)
            writer.Write("<div id='{0}' class='{1}'>{0}: {1}</div>\n", part.ID, part.CssClass);

        writer.Write("<h2>Tool pane of carousel</h2>\n");
        foreach (EditorPart editor in carousel.CreateEditorParts())
            editor.RenderControl(writer);
        writer.Write("\n<dl>\n");
        foreach (PropertyInfo property in typeof(AECarousel).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
        {
            WebBrowsableAttribute browsable = (WebBrowsableAttribute)Attribute.GetCustomAttribute(property, typeof(WebBrowsableAttribute));
            if (browsable != null && browsable.Browsable)
                writer.Write("<dt>{0}</dt><dd>{1}</dd>\n", ((WebDisplayNameAttribute)Attribute.GetCustomAttribute(property, typeof(WebDisplayNameAttribute))).DisplayName,
                    HttpUtility.HtmlEncode(property.GetValue(carousel, null)));
        }
        writer.Write("</dl>");
        Parts.Text = writer.InnerWriter.ToString();
    }
</script>
<html>
<head><title>Pictures</title></head>
<body>
<form runat="server">
<asp:Literal ID="Parts" runat="server" />
</form>
</body>
</html>
