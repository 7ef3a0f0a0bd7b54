/*
 * Maps every URL to controller/action/id, with Login/Login as the default, and keeps a count of
 * live sessions in application state. Application_Start sets that count to zero before any session
 * handler adds or subtracts one.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace Digitalsign712
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            Application["TotalOnlineUsers"] = 0;
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Login", action = "Login", id = UrlParameter.Optional });
        }

        protected void Session_Start()
        {
            // The lock makes the read and the write one step, so two sessions starting at once
            // both get counted.
            Application.Lock();
            Application["TotalOnlineUsers"] = (int)Application["TotalOnlineUsers"] + 1;
            Application.UnLock();
        }

        protected void Session_End()
        {
            Application.Lock();
            Application["TotalOnlineUsers"] = (int)Application["TotalOnlineUsers"] - 1;
            Application.UnLock();
        }
    }
}
