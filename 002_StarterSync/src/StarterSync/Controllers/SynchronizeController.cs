/*
 * Lets HTTP clients start (POST) or stop (GET) synchronization; each action calls the main form's
 * static method and returns 200 OK.
 */
using System.Web.Http;

namespace Starter.Sync.Controllers
{
    public sealed class SynchronizeController : ApiController
    {
        [HttpPost]
        public IHttpActionResult Start()
        {
            FrmMain.StartSyncThread();

            return Ok();
        }

        [HttpGet]
        public IHttpActionResult Stop()
        {
            FrmMain.StopSyncThread();

            return Ok();
        }
    }
}
