/*
 * Unit tests for the AECarousel web part that run in the test process without a page. They build
 * the part directly, feed it a field connection through a small provider, and read its private
 * fields by reflection to check what the connection and the editor pane did.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using AECarouselWebpart;
using Xunit;

public class PartTests
{
    /// <summary>
    /// Calls back at once with Value and reports a null schema, so the part's fields can be checked
    /// as soon as SetConnectionInterface returns.
    /// </summary>
    class Provider : IWebPartField
    {
        public object Value;
        public PropertyDescriptor Schema { get { return null; } }
        public void GetFieldValue(FieldCallback callback) { callback(Value); }
    }

    static object Field(AECarousel part, string name)
    {
        // Reads a private instance field by name; if the field is renamed, GetField returns null
        // and the test fails with a NullReferenceException.
        return typeof(AECarousel).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(part);
    }

    static string Render(EditorPart editor)
    {
        StringWriter text = new StringWriter();
        editor.RenderControl(new HtmlTextWriter(text));
        return text.ToString();
    }

    [Fact]
    public void EditorPartIsTheProductPanel()
    {
        AECarousel part = new AECarousel { ID = "pictures" };
        // Mono's WebPart lacks CreateEditorParts, so the call goes to AECarousel's own method (shared/NOTES.md).
        EditorPartCollection editors = (EditorPartCollection)typeof(AECarousel).GetMethod("CreateEditorParts").Invoke(part, null);

        MyEditor editor = Assert.IsType<MyEditor>(Assert.Single(editors));
        Assert.Equal("pictures_editorPart", editor.ID);
        Assert.Contains("Image Carousel Web Part", Render(editor));
        Assert.Contains("Version 2.0.17", Render(editor));
        Assert.DoesNotContain("color=green", Render(editor));
        try
        {
            // licenseInfo is static and shared by every AECarousel, so the finally block sets it
            // back to empty for the other tests.
            AECarousel.licenseInfo = "Licensed to Contoso";
            Assert.Contains("<font color=green>Licensed to Contoso</font>", Render(editor));
        }
        finally
        {
            AECarousel.licenseInfo = "";
        }
        Assert.True(editor.ApplyChanges());
    }

    [Fact]
    public void FieldConnectionDeliversTheValue()
    {
        AECarousel part = new AECarousel();
        part.SetConnectionInterface(new Provider { Value = "Harbour" });

        Assert.Equal("Harbour", Field(part, "myConnField"));
        Assert.True((bool)Field(part, "isConnected"));
        Assert.Contains("Value=Harbour", (string)Field(part, "debugLog"));
    }

    [Fact]
    public void FieldConnectionWithoutValueStaysUnconnected()
    {
        // Both null and DBNull count as no value: the field stays empty and the part stays
        // unconnected.
        foreach (object value in new object[] { null, DBNull.Value })
        {
            AECarousel part = new AECarousel();
            part.SetConnectionInterface(new Provider { Value = value });

            Assert.Equal("", Field(part, "myConnField"));
            Assert.False((bool)Field(part, "isConnected"));
        }
    }
}
