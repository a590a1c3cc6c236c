// A plain stand-in for the content-management system that hosts the back-office pages and tasks:
// only the members that the parts call. The host is not rebuilt; its sign-in and translations are not here.
namespace umbraco.interfaces
{
    public interface ITask
    {
        int UserId { set; }

        int TypeID { get; set; }

        string Alias { get; set; }

        int ParentID { get; set; }

        bool Save();

        bool Delete();
    }

    public interface ITaskReturnUrl
    {
        string ReturnUrl { get; }
    }
}

namespace umbraco.BasePages
{
    /// <summary>
    /// The back office's base page; the host's sign-in check is not part of the stand-in.
    /// </summary>
    public class UmbracoEnsuredPage : System.Web.UI.Page
    {
    }
}

namespace umbraco.uicontrols
{
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// A plain container that shows its Text, given HTML-encoded by the page, as the page's heading.
    /// </summary>
    public class UmbracoPanel : Panel
    {
        public string Text
        {
            get { return (string)this.ViewState["Text"]; }
            set { this.ViewState["Text"] = value; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("<h1>" + this.Text + "</h1>");
            base.RenderContents(writer);
        }
    }

    public class Pane : Panel
    {
    }
}

namespace umbraco.cms.businesslogic.member
{
    using System;
    using System.Configuration;
    using System.Globalization;
    using System.Linq;

    public class MemberGroup
    {
        public int Id { get; private set; }

        public string Text { get; private set; }

        /// <summary>
        /// The member groups named in the application's setting MemberGroups, as "id:name" pairs
        /// separated by commas.
        /// </summary>
        public static MemberGroup[] GetAll
        {
            get
            {
                return (ConfigurationManager.AppSettings["MemberGroups"] ?? string.Empty)
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(pair => pair.Split(':'))
                    .Select(pair => new MemberGroup { Id = int.Parse(pair[0].Trim(), CultureInfo.InvariantCulture), Text = pair[1].Trim() })
                    .ToArray();
            }
        }
    }
}

namespace umbraco.BusinessLogic
{
    /// <summary>
    /// The host's translated texts; its language files are not rebuilt, so a key stands as its text.
    /// </summary>
    public static class ui
    {
        public static string Text(string key)
        {
            return key;
        }
    }
}

namespace umbraco.IO
{
    using System;
    using System.IO;
    using System.Web;

    public static class IOHelper
    {
        /// <summary>
        /// Maps a "~/" path to the web application's folder in a request, else to the running
        /// program's own folder; a rooted path stays as it is.
        /// </summary>
        public static string MapPath(string path, bool useHttpContext)
        {
            if (HttpContext.Current != null)
            {
                return HttpContext.Current.Server.MapPath(path);
            }

            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.StartsWith("~/") ? path.Substring(2) : path);
        }
    }
}
