/*
 * Sets up application-wide state when the web application starts. It makes sure four default roles
 * exist, and when any of them had to be created it seeds an "admin" account belonging to all four.
 * It then publishes the configured language cultures in application state. License data is read at
 * application start and again at each new session, and pages reach the current user's profile
 * through a typed property.
 */
using System;
using System.Web;
using System.Web.Configuration;
using System.Web.Profile;
using System.Web.Security;

// Licensing system
using License;

namespace ASP
{
    public class global_asax : HttpApplication
    {

        #region Private Methods

        [LicenseProviderAttribute(typeof(License.CombinedLicenseProvider))]
        private void Application_Start(object sender, EventArgs e)
        {
            Boolean needToCreateUsers = false;

            // Creates all default roles, if not already created

            if (!Roles.RoleExists("Administrators"))
            {
                Roles.CreateRole("Administrators");
                // Creating any role marks the store as freshly set up, and that is the only
                // condition under which the admin account is seeded below.
                needToCreateUsers = true;
            }

            if (!Roles.RoleExists("Managers"))
            {
                Roles.CreateRole("Managers");
                needToCreateUsers = true;
            }

            if (!Roles.RoleExists("Developers"))
            {
                Roles.CreateRole("Developers");
                needToCreateUsers = true;
            }

            if (!Roles.RoleExists("Testers"))
            {
                Roles.CreateRole("Testers");
                needToCreateUsers = true;
            }

            // Creates all default users

            if (needToCreateUsers)
            {
                // If all four roles already existed, this block is skipped even when no "admin"
                // user exists.
                if (Membership.GetUser("admin") == null)
                {
                    Membership.CreateUser("admin", WebConfigurationManager.AppSettings["AdminPassword"]);

                    Roles.AddUserToRole("admin", "Administrators");
                    Roles.AddUserToRole("admin", "Managers");
                    Roles.AddUserToRole("admin", "Developers");
                    Roles.AddUserToRole("admin", "Testers");
                }
            }

            // Fills the controller with all supported language cultures

            String availableLanguages = WebConfigurationManager.AppSettings["AvailableLanguages"];
            // For "en-US,fr-FR" this yields ["en-US", "fr-FR"]; entries are not trimmed, so
            // "en-US, fr-FR" gives " fr-FR". If the setting is missing, the string is null and
            // Split throws.
            String[] cultures = availableLanguages.Split(',');

            // Stored in Application state, so every request shares the array under the same key
            // name as the setting.
            this.Application["AvailableLanguages"] = cultures;

            // Reads the license data
            LicenseManager.GetLicense();
        }

        private void Application_End(object sender, EventArgs e)
        {
        }

        private void Application_Error(object sender, EventArgs e)
        {
        }

        [LicenseProviderAttribute(typeof(License.CombinedLicenseProvider))]
        private void Session_Start(object sender, EventArgs e)
        {
            // Reads the license data
            LicenseManager.GetLicense();
        }

        private void Session_End(object sender, EventArgs e)
        {
        }

        #endregion

        #region Protected Properties

        protected DefaultProfile Profile
        {
            get
            {
                // Throws InvalidCastException if the current profile object is not a
                // DefaultProfile.
                return (DefaultProfile)Context.Profile;
            }
        }

        #endregion

    }
}
