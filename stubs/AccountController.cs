// STAND-IN for sign-in, which belongs to another program: a plain page that signs an existing user in by user name
// with Forms authentication (no password). Web.config's <forms loginUrl> points here.
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace SkillsRecord.Controllers
{
    public class AccountController : Controller
    {
        [HttpGet]
        public ActionResult Login(string returnUrl)
        {
            return SignInPage(returnUrl, null);
        }

        private ActionResult SignInPage(string returnUrl, string message)
        {
            return Content("<!DOCTYPE html><html><head><title>Sign in</title></head><body><h1>Sign in</h1>" +
                (message == null ? "" : "<p>" + HttpUtility.HtmlEncode(message) + "</p>") +
                "<form method=\"post\" action=\"/Account/Login\"><input type=\"hidden\" name=\"returnUrl\" value=\"" + HttpUtility.HtmlAttributeEncode(returnUrl) + "\" />" +
                "<label>User name <input name=\"userName\" /></label> <button type=\"submit\">Sign in</button></form></body></html>", "text/html");
        }

        [HttpPost]
        public ActionResult Login(string userName, string returnUrl)
        {
            var user = SYNEMEX.PDL.Users.Domain.User.GetByUserName(userName);
            if (user == null)
            {
                return SignInPage(returnUrl, "No such user");
            }
            FormsAuthentication.SetAuthCookie(user.UserName, false);
            return Redirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/SkillsRecord");
        }
    }
}
