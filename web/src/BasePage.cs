using System;

namespace Base
{
    /// <summary>
    /// The pages' base page.
    /// </summary>
    public class BasePage : System.Web.UI.Page
    {
        protected virtual void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
