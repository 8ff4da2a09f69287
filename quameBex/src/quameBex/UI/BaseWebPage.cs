/*
 * Base page that collects exceptions in a list per page instance. Derived pages add errors, check
 * whether any exist, and read the list, which is the live instance itself.
 */
namespace quameBex.UI
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Collections;

    public class BaseWebPage : System.Web.UI.Page 
    {
        private ArrayList errorList = new ArrayList();

        protected void AddError(Exception ex)
        {
            this.errorList.Add(ex);
        }

        protected bool HasError()
        {
            return this.errorList.Count != 0;
        }

        protected ArrayList ErrorList()
        {
            return this.errorList;
        }
    }
}
