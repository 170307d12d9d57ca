/*
 * Maps two fixed paths, Sync/start and Sync/stop, onto the Start and Stop actions of the
 * Synchronize controller, in the route table of the self-hosted API passed in by the caller.
 */
using System.Web.Http;

namespace Starter.Sync.App_Start
{
    internal static class RouteConfig
    {
        internal static void CreateRoutes(HttpRouteCollection routes)
        {

            routes.MapHttpRoute(
                    name: "Start Sync",
                    routeTemplate: "Sync/start",
                    defaults: new { controller = "Synchronize", action = "Start" }
                );

            routes.MapHttpRoute(
                    name: "Stop Sync",
                    routeTemplate: "Sync/stop",
                    defaults: new { controller = "Synchronize", action = "Stop" }
                );
        }
    }
}
